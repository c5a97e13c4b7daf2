/* Stand-in for winspool.drv's SetDefaultPrinter (Windows-only), which the print client calls through
 * P/Invoke (TELVOVIO.OpenCloudPrint.PrintClient/Print/Externs.cs). Mono maps winspool.drv to this
 * library (libwinspool.so, a <dllmap> in the program's App.config). It makes the named CUPS queue the
 * user's default destination by running `lpoptions -d <name>`, the same default that Mono's printing
 * and lpstat read. Returns 1 (TRUE) when lpoptions succeeded, 0 (FALSE) otherwise, e.g. for an
 * unknown queue. Built by the program's project with gcc. */
#include <fcntl.h>
#include <sys/wait.h>
#include <unistd.h>

int SetDefaultPrinter(const char *name)
{
    int status;
    pid_t pid;

    if (name == NULL || *name == '\0')
        return 0;
    pid = fork();
    if (pid < 0)
        return 0;
    if (pid == 0) {
        /* lpoptions lists the queue's options on stdout; keep them out of the program's output. */
        int null = open("/dev/null", O_WRONLY);
        if (null >= 0) {
            dup2(null, STDOUT_FILENO);
            dup2(null, STDERR_FILENO);
        }
        execlp("lpoptions", "lpoptions", "-d", name, (char *)NULL);
        _exit(127);
    }
    if (waitpid(pid, &status, 0) < 0)
        return 0;
    return WIFEXITED(status) && WEXITSTATUS(status) == 0;
}

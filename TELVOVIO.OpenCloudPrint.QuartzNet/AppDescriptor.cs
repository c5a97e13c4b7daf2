/*
 * Exposes the running process's executable file name to the log factories.
 */
using System.Diagnostics;
using System.IO;

namespace TELVOVIO.OpenCloudPrint.QuartzNet
{
    class AppDescriptor
    {
        internal static string AppName = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
    }
}

/*
 * Holds the running executable's file name, used to configure log4net loggers.
 */
using System.Diagnostics;
using System.IO;

namespace TELVOVIO.OpenCloudPrint.Mediator
{
    class AppDescriptor
    {
        internal static string AppName = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
    }
}

using System.Diagnostics;
using System.IO;

namespace TELVOVIO.OpenCloudPrint.PrintClient
{
    class AppDescriptor
    {
        /// <summary>
        /// The executable's file name, passed to the log factories as the application name.
        /// </summary>
        internal static string AppName = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
    }
}

/*
 * Holds the running executable's file name, which log factories receive.
 */
using System.Diagnostics;
using System.IO;

namespace TELVOVIO.OpenCloudPrint.WebApi
{
    internal class AppDescriptor
    {
        internal static string AppName = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
    }
}

/*
 * Holds the executable file name of the current process, used as the application name by each log
 * factory in these files.
 */
namespace TELVOVIO.OpenCloudPrint.WebSocketSharp
{
    internal class AppDescriptor
    {
        /// <summary>
        /// AppName
        /// </summary>
        internal static string AppName { get; set; } = System.IO.Path.GetFileName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
    }
}

using System.Diagnostics;
using System.IO;

namespace TELVOVIO.OpenCloudPrint.FluentScheduler
{
    /// <summary>
    /// 应用程序描述符
    /// </summary>
    class AppDescriptor
    {
        //程序名字
        internal static string AppName =  Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
    }
}

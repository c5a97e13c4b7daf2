/*
 * Gives QuartzServerFactory the type name it creates, taken from the ServerImplementationType app
 * setting, or QuartzServer when that setting is missing.
 */
using System.Configuration;

namespace TELVOVIO.OpenCloudPrint.QuartzNet
{
    /// <summary>
    /// QuartzServerFactory 的配置：要创建的服务类型，取自配置文件的 ServerImplementationType，
    /// 未配置时为 QuartzServer
    /// </summary>
    public class Configuration
    {
        public static string ServerImplementationType => ConfigurationManager.AppSettings["ServerImplementationType"] ?? "TELVOVIO.OpenCloudPrint.QuartzNet.QuartzServer, TELVOVIO.OpenCloudPrint.QuartzNet";
    }
}

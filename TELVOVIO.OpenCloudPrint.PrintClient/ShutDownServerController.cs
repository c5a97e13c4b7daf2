using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using System;
using System.Web;
using System.Web.Http;

namespace TELVOVIO.OpenCloudPrint.PrintClient
{
    /// <summary>
    /// 关闭本地服务的控制器
    /// </summary>
    [ExceptionHandling]
    internal class ShutDownServerController : ApiController
    {
        /// <summary>
        /// 关闭打印客户端
        /// </summary>
        public void Get()
        {
            // 关闭本地打印客户端
            Environment.Exit(0);
        }
    }
}

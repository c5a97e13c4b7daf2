/*
 * Logs any exception that escapes a Web API action on a controller marked with this attribute,
 * through a log4net logger built once from Config\log4net.config under the application base
 * directory.
 */
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using System;
using System.Net.Http;
using System.Web.Http.Filters;
using System.IO;

namespace TELVOVIO.OpenCloudPrint.PrintClient
{
    /// <summary>
    /// exception handling attribute, log unhanlded exception.
    /// </summary>
    public class ExceptionHandlingAttribute : ExceptionFilterAttribute
    {
        //默认的日志组件
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Config\log4net.config"), AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// 异常处理
        /// </summary>
        /// <param name="context"></param>
        public override void OnException(HttpActionExecutedContext context)
        {
            // Only logs: context.Response is left unset, so Web API still sends its own error
            // response to the caller.
            logger.Error(context.Exception);
        }
    }
}

/*
 * Exception filter on the controllers that logs any unhandled action exception through log4net. It
 * only logs and sets no response, so Web API still sends its own error reply.
 */
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using System;
using System.Web.Http.Filters;

namespace TELVOVIO.OpenCloudPrint.WebApi
{
    public class ExceptionHandlingAttribute : ExceptionFilterAttribute
    {
        static ILogFactory log4NetFactory = new Log4NetFactory("Config\\log4net.config", AppDescriptor.AppName);
        static ILog logger = log4NetFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public override void OnException(HttpActionExecutedContext context)
        {
            logger.Error(context.Exception);
        }
    }
}

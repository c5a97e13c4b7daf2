/*
 * GET api/HealthCheck logs a debug line with the local time and always returns true, so any reply
 * shows the host is serving requests.
 */
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using System;
using System.Web.Http;

namespace TELVOVIO.OpenCloudPrint.WebApi
{
    [ExceptionHandling]
    public class HealthCheckController : ApiController
    {
        /// <summary>
        /// Yields the same executable name as the shared descriptor.
        /// </summary>
        static string appName = System.IO.Path.GetFileName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
        static ILogFactory log4NetFactory = new Log4NetFactory("Config\\log4net.config", appName);
        static ILog logger = log4NetFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        // GET api/HealthCheck
        public Boolean Get()
        {
            logger.Debug(string.Format("GET API/HealthCheck,{0}", DateTime.Now));
            return true;
        }
    }
}

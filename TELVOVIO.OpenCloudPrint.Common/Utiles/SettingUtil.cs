using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;

namespace TELVOVIO.OpenCloudPrint.Common.Utiles
{
    /// <summary>
    /// Settings by name and the debug trace of the print path.
    /// </summary>
    public class SettingUtil
    {
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), "");
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The dict setting of that name, else the program's setting (App.config, any case).
        /// </summary>
        public static string GetParam(string name)
        {
            return CachUtile.GetValue(name) ?? ConfigurationManager.AppSettings[name];
        }

        public static void DebugLogRecord(string message)
        {
            logger.Debug(message);
        }
    }
}

/*
 * A scheduled job that copies name and value pairs from DictManager into the CachUtile cache and
 * then adds two fixed entries, allToken and sug. Any exception is logged with an RCS Error prefix
 * and ends the run.
 */
using FluentScheduler;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.DataAccess;
using TELVOVIO.OpenCloudPrint.DataAccess.Entities;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using System;
using System.IO;
using System.Reflection;

namespace TELVOVIO.OpenCloudPrint.FluentScheduler
{
    public class RefreshCacheScheduler : IJob
    {
        private readonly static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        private readonly static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void Execute()
        {
            logger.Info("Refresh Cache ... ");
            try
            {
                var dictEntityList = new DictManager().GetList();
                if (dictEntityList != null)
                    foreach (DictEntity dict in dictEntityList)
                    {
                        // Entries with an empty name or value are skipped rather than cached.
                        if (string.IsNullOrEmpty(dict.name) || string.IsNullOrEmpty(dict.value))
                            continue;
                        CachUtile.Add(dict.name, dict.value);
                    }
                // These lines run after the loop, so an exception from GetList or from any earlier
                // Add leaves them unset for that run.
                CachUtile.Add("allToken", "YOUR_ALL_TOKEN");
                CachUtile.Add("sug", "YOUR_SUG_KEY");
            }
            catch (Exception ex)
            {
                logger.Error("RCS Error:" + ex.Message);
            }
        }
    }
}

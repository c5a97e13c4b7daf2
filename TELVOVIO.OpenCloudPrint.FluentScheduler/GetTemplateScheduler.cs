/*
 * A FluentScheduler job that logs a line each time the scheduler runs it and then rebuilds the
 * local template cache through TemplateProcess.PersistLocalCacheData. Two private helpers build a
 * file path by appending a name to AppManagementInfo.GetResourceTemplate. One writes the content
 * passed through Base64Utile.base64enorde to that path, and the other deletes the file there.
 */
using FluentScheduler;
using System;
using System.IO;
using System.Reflection;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.Common;

namespace TELVOVIO.OpenCloudPrint.FluentScheduler
{
    public class GetTemplateScheduler : IJob
    {
        /// <summary>
        /// Created once for the type and shared by all instances; log settings are read from
        /// Config\log4net.config under the application base directory.
        /// </summary>
        private readonly static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        private readonly static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void Execute()
        {
            logger.Info("RFSC...");
            // 轮询获取所有的模板
            RefreshLocalTemplateCache();
        }

        private void RefreshLocalTemplateCache()
        {
            TemplateProcess.PersistLocalCacheData();
        }

        private void WriteTemplateText(string name, string content)
        {
            var filePath = AppManagementInfo.GetResourceTemplate + name;
            File.WriteAllText(filePath, Base64Utile.base64enorde(content, true));
        }

        private void DropTemplateTxt(string name)
        {
            var filePath = AppManagementInfo.GetResourceTemplate + name;
            File.Delete(filePath);
        }
    }
}

/*
 * Reads and writes the local template cache file. The file holds a JSON list of
 * TemplateCacheEntity that is passed through Base64Utile.base64enorde when written and read. One
 * static reader-writer lock lets reads run together but keeps the single writer apart from them
 * within this process. Failures are logged, and a read failure leads to an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Model;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TELVOVIO.OpenCloudPrint.Common
{

    public class TemplateCacheFileProcess
    {
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"));
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Captured once at type initialization, so reading it also ensures the templates folder
        /// exists.
        /// </summary>
        private static string CacheFilePath = AppManagementInfo.GetResourceTemplateCacheFile;

        private static ReaderWriterLockSlim readerWriterLockSlim = new ReaderWriterLockSlim();

        /// <summary>
        /// 实时获取本地模板缓存数据
        /// </summary>
        public static List<TemplateCacheEntity> GetTemplateLocalCacheList()
        {
            List<TemplateCacheEntity> templateCacheList = new List<TemplateCacheEntity>();
            readerWriterLockSlim.EnterReadLock();
            try
            {
                string jsonStr = FileHelper.GetContentByPath(CacheFilePath);
                if (!string.IsNullOrEmpty(jsonStr))
                {
                    // An empty or new file yields the empty list created above, so callers never
                    // receive null.
                    templateCacheList = JArray.Parse(Base64Utile.base64enorde(jsonStr, false)).ToObject<List<TemplateCacheEntity>>(); 
                }
            }
            catch (Exception ex)
            {
                logger.Error("Read local cache file error:" + ex.Message);
            }
            finally
            {
                readerWriterLockSlim.ExitReadLock();
            }
            return templateCacheList;
        }

        /// <summary>
        /// 写入本地模板缓存文件
        /// </summary>
        /// <param name="templateCacheList"></param>
        public static void WriteCacheFile(List<TemplateCacheEntity> templateCacheList)
        {
            // A null or empty list never overwrites the file, so existing cached entries cannot be
            // cleared through this method.
            if (templateCacheList != null && templateCacheList.Count > 0)
            {
                try
                {
                    readerWriterLockSlim.EnterWriteLock();
                    // The whole file is rewritten under the write lock, so no reader sees a
                    // half-written file.
                    FileHelper.ReWriteFileContent(CacheFilePath, Base64Utile.base64enorde(JsonConvert.SerializeObject(templateCacheList), true));
                }
                catch (Exception ex)
                {
                    logger.Error("Persist cached data error:" + ex.Message + " ");
                }
                finally
                {
                    readerWriterLockSlim.ExitWriteLock();
                }
            }
        }
    }
}

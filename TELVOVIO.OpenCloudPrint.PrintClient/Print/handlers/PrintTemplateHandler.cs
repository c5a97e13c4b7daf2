/*
 * Fetches template content by code and version and keeps copies of it.
 * RequestTemplateContentByCode checks the code and lets TemplateProcess fill the master and custom
 * strings that the two getters expose. The constructor loads a mappings file under the resource
 * template directory that pairs cache keys with local file names. Other helpers read a mapped
 * file, request a template over HTTP, and store fetched content in memory for 600 seconds and in a
 * mapped file, adding mappings and rewriting the mappings file when a key is new.
 */
using TELVOVIO.OpenCloudPrint.Common;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.exception;
using Newtonsoft.Json.Linq;

using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.Interfaces;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.handlers
{
    public class PrintTemplateHandler
    {
        /// <summary>
        /// Filled by reference from TemplateProcess or by the HTTP request; empty until a fetch
        /// succeeds.
        /// </summary>
        private string masterTemplateContent = string.Empty;
        private string customTemplateContent = string.Empty;

        private static ILogFactory log4NetFactory = new Log4NetFactory
            (Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Maps a cache key to a local file name; loaded in the constructor and extended whenever a
        /// new key is cached.
        /// </summary>
        private Dictionary<string, string> maplist;

        public string GetMasterTemplateContent
        {
            get
            {
                return masterTemplateContent;
            }
        }

        public string GetCustomTemplateContent
        {
            get
            {
                return customTemplateContent;
            }
        }

        /// <summary>
        /// Creates the template directory if it is missing, so construction touches the file
        /// system.
        /// </summary>
        public PrintTemplateHandler()
        {
            maplist = GetTemplateFilesMapping();
        }


        /// <summary>
        /// 请求文档模板数据
        /// </summary>
        /// <param name="templateCode"></param>
        /// <param name="templateVersion"></param>
        public void RequestTemplateContentByCode(string templateCode, string templateVersion)
        {
            //1、判断模板编码 是否为空
            if (string.IsNullOrEmpty(templateCode))
            {
                // Only the code is required; an empty version is passed on as it is.
                throw new PrintException("JDE0000002", "templateCode");
            }
            TemplateProcess.GetTemplateContentByCode(templateCode, templateVersion,
                ref masterTemplateContent,
                ref customTemplateContent
                );
            return;
        }

        /// <summary>
        /// 读取本地模版数据
        /// </summary>
        /// <param name="mapKey"></param>
        /// <returns></returns>
        string GetTemplateContentFromLocal(string mapKey)
        {
            string localbase64Data = "";
            // An unknown key returns an empty string without touching the cache.
            if (maplist.ContainsKey(mapKey))
            {
                string tempMapKey = maplist[mapKey];
                localbase64Data = Base64Utile.base64enorde(GetTemplateText(tempMapKey));

                if (!string.IsNullOrEmpty(localbase64Data))
                {
                    // Only non-empty content is cached, under "template_" plus the key, for 600
                    // seconds.
                    CachUtile.Add("template_" + mapKey, localbase64Data, 600);
                }
            }
            return localbase64Data;
        }

        //按本地文件名称读取文件内容
        string GetTemplateText(string filename)
        {
            string filecontent = string.Empty;
            if (!string.IsNullOrEmpty(filename))
            {
                try
                {
                    // The file name is appended directly to the resource path. A read error is
                    // logged and gives an empty string.
                    filecontent = File.ReadAllText(AppManagementInfo.GetResourceTemplate + filename);
                }
                catch (Exception exp)
                {
                    logger.Error("Get local templdate [" + filename + "] error:" + Environment.NewLine + exp.Message);
                }
            }
            return filecontent;
        }



        //按key获取缓存中模版信息
        string GetMemoryCache(string key)
        {
            // Uses the same "template_" prefix as the cache writes.
            return CachUtile.GetValue("template_" + key);
        }

        /// <summary>
        /// 向服务器请求模版数据
        /// </summary>
        /// <param name="templateUrl"></param>
        void HttpRequestTemplateContentByCode(string templateUrl)
        {
            try
            {
                var httpTemplateJsonStr = HttpClient.GetInfoForUrl(templateUrl);
                JObject httpResponseInfoJsonObj = JObject.Parse(httpTemplateJsonStr);
                // A response without "code" throws here; like every failure in this method, it
                // ends as JDE0000800 wrapping the original exception.
                string code = httpResponseInfoJsonObj["code"].ToString();

                if (code == "200")
                {
                    JObject data = (JObject)httpResponseInfoJsonObj["data"];
                    masterTemplateContent = Base64Utile.base64enorde(data["tempData"].ToString());
                    customTemplateContent = Base64Utile.base64enorde(data["cusTempData"]?.ToString());
                }
                else
                {


                    logger.Info($"{code}:{httpResponseInfoJsonObj["message"]}");
                    throw new PrintException($"Inner service status: {code} {httpResponseInfoJsonObj["message"]}");
                }


                // Disk and memory copies are refreshed only when the master content is non-empty;
                // the custom template is stored under the URL with a "_custom" suffix.
                if (!string.IsNullOrEmpty(masterTemplateContent))
                {
                    //模板存入本地文件
                    RebuildTemplateCache(templateUrl, masterTemplateContent);

                    //custom template
                    if (!string.IsNullOrEmpty(customTemplateContent))
                    {
                        RebuildTemplateCache($"{templateUrl}_custom", customTemplateContent);
                    }

                }
            }
            catch (Exception exp)
            {
                logger.Error($"Get template error:{exp.Message}");
                throw new PrintException("JDE0000800", exp);
            }
        }

        /// <summary>
        /// 读取映射文件 获取模版本地文件列表信息
        /// </summary>
        /// <returns></returns>
        Dictionary<string, string> GetTemplateFilesMapping()
        {
            var mappingContent = new Dictionary<string, string>();
            var resourceDirectory = AppManagementInfo.GetResourceTemplate;
            if (!Directory.Exists(resourceDirectory))
            {
                Directory.CreateDirectory(resourceDirectory);
            }

            // After newlines are stripped and the text is passed through base64enorde, pairs are
            // split on ';' and then on ','; "a,x;b,y" gives a→x and b→y, and the first occurrence
            // of a duplicate key wins.
            resourceDirectory = $"{resourceDirectory}mappings";
            if (File.Exists(resourceDirectory))
            {
                var mappingFileContent = File.ReadAllText(resourceDirectory);
                mappingFileContent = Base64Utile.base64enorde(mappingFileContent.Replace("\n", ""));
                string[] mappings = mappingFileContent.Split(new char[] { ';' });
                foreach (string mp in mappings)
                {
                    string[] item = mp.Split(new char[] { ',' });
                    if (!mappingContent.ContainsKey(item[0]))
                    {
                        mappingContent.Add(item[0], item[1]);
                    }
                }

            }
            return mappingContent;
        }


        //更新本地缓存
        void RebuildTemplateCache(string cacheKey, string content)
        {
            //缓存到本地
            UpdateLocalTemplatecontentCacheFile(cacheKey, content);

            //缓存到内存中600秒
            CachUtile.Add("template_" + cacheKey, content, 600);

        }

        /// <summary>
        /// 更新本地模版缓存文件
        /// </summary>
        /// <param name="tempCacheStr"></param>
        /// <param name="templateContent"></param>
        void UpdateLocalTemplatecontentCacheFile(string tempCacheStr, string templateContent)
        {
            try
            {
                // An existing key overwrites its file. A new key gets a name made from a GUID and
                // the current Unix milliseconds, and the mappings file is rewritten. Errors are
                // only logged, so the memory cache is still updated afterwards.
                if (maplist.ContainsKey(tempCacheStr))  //如果缓存映射文件已存在
                {
                    //写入对应的文件内容
                    WriteTemplateText(maplist[tempCacheStr], templateContent);
                }
                else   //如果模版不存在，则创建
                {
                    var id = $"{Guid.NewGuid().ToString("N")}{DateTimeOffset.Now.ToUnixTimeMilliseconds()}";
                    maplist.Add(tempCacheStr, id);
                    WriteTemplateText(maplist[tempCacheStr], templateContent);
                    UpdateMaplistFile();
                }
            }
            catch (Exception exp)
            {
                logger.Error($"ULTCF:{exp.Message}");
            }
        }

        //将模板信息写入文件中
        void WriteTemplateText(string name, string content)
        {
            string fileName = AppManagementInfo.GetResourceTemplate + name;
            // Content passes through the two-argument base64enorde form before it is written,
            // while reads pass file text through the one-argument form.
            File.WriteAllText(fileName, Base64Utile.base64enorde(content, true));
        }

        //将模板信息从文件文件中删除
        void DropTemplateTxt(string name)
        {
            string fileName = AppManagementInfo.GetResourceTemplate + name;
            File.Delete(fileName);
        }

        void UpdateMaplistFile()
        {
            string con = string.Empty;
            foreach (var item in maplist)
            {
                // Builds key,name pairs joined by ';', the same format GetTemplateFilesMapping
                // splits: {a:x, b:y} becomes "a,x;b,y" once the trailing ';' is trimmed.
                con += $"{item.Key},{item.Value};";
            }

            File.WriteAllText(AppManagementInfo.GetResourceTemplateMapping, Base64Utile.base64enorde(con.Trim(new char[] { ';' }), true));
        }
    }
}

/*
 * Fetches print templates and keeps them in two caches: a keyed memory cache reached through
 * CachUtile, and the static templateCacheList, which InitialCacheList fills from the cache file
 * and PersistLocalCacheData writes back. Each getter tries the memory cache and the list before
 * the server unless the strategy is RealTime. Server results are written to both caches, and the
 * tier used is recorded per thread in GetTemplateContentMode. All threads share the list; updates,
 * lastUseTime stamps and the persist snapshot each take readerWriterLockSlim. InitialCacheList has
 * to run before lookups can find disk entries, because the list starts empty.
 */
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;

namespace TELVOVIO.OpenCloudPrint.Common
{
    /// <summary>
    /// Loads template content through three tiers: the in-memory cache, the on-disk cache list and
    /// the template server, in that order. With cache strategy "RealTime" both caches are skipped
    /// and the server is always asked. Both caches hold the template as the server encodes it
    /// (base64); the public methods return the decoded JSON text.
    /// </summary>
    public class TemplateProcess
    {
        static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"Config\log4net.config"));

        private static readonly ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Entries are found by exact url string. UpdateTemplateLocalCacheList replaces an entry
        /// with the same url instead of adding a second one.
        /// </summary>
        public static List<TemplateCacheEntity> templateCacheList = new List<TemplateCacheEntity>();

        /// <summary>
        /// Taken for writing when the list changes and when an entry's lastUseTime is stamped.
        /// PersistLocalCacheData takes only the read side, to copy the list.
        /// </summary>
        private static  ReaderWriterLockSlim readerWriterLockSlim = new ReaderWriterLockSlim();

        /// <summary>
        /// With [ThreadStatic] each thread has its own copy, so concurrent requests on different
        /// threads cannot overwrite each other's mode.
        /// </summary>
        [ThreadStatic]
        private static int getTemplateContentMode;

        /// <summary>
        /// Where this thread's last template came from: 1 the memory cache, 2 the local cache
        /// list, 3 the template server (0 before any).
        /// </summary>
        public static int GetTemplateContentMode
        {
            get { return getTemplateContentMode; }
            private set { getTemplateContentMode = value; }
        }
        

        /// <summary>
        /// Every call ends with a server request. The server text replaces any text the caches
        /// returned. A failed request is logged with the attempt count and rethrown, so the caller
        /// gets no cached fallback.
        /// </summary>
        public static string GetCustomTemplateByUrlRetry(string url)
        {

            string templateContent = "";
            // Used only in the log message: 1 after the first request, and 2 once the second
            // request to the host-replaced URL has been tried.
            int retry = 1;
            try
            {

               
                //获取策略
                string cacheStrategy = TELVOVIO.OpenCloudPrint.Common.Utiles.CachUtile.GetValue("cacheStrategy");

                if (cacheStrategy != "RealTime")
                {
                    //首先从内存Cache里面读取
                    templateContent = TemplateProcess.GetTemplateContentFromMemory("template_" + url);
                    // Set before it is known whether the memory cache hit; a list hit or a server
                    // result overwrites it below.
                    GetTemplateContentMode = 1;

                    //如果获取不到，则从本地硬盘CacheList列表里面获取
                    if (string.IsNullOrEmpty(templateContent))
                    {
                        TemplateCacheEntity tc = TemplateProcess.GetTemplateContentFromTemplateCacheList(url);
                        if (tc != null)
                        {
                            templateContent = tc.tempData;
                            GetTemplateContentMode = 2;
                        }
                    }
                }

                //替换域名
                url = ChangeTempLateUrlHost(url);
                
                // The memory and list writes below use this host-replaced URL, while the cache
                // reads above used the URL as passed in.
                string changedUrl = url;
                var templateUri = new Uri(url);

                // For the storage host the request goes through the template domain instead,
                // carrying path and query as one URL-encoded parameter; a path of /t/a.json?v=1 is
                // sent as path=%2Ft%2Fa.json%3Fv%3D1.
                if (templateUri.Host.Contains("storage.cloudprint.example"))
                {
                    changedUrl = ConfigurationUtil.TEMPLATE_DOMAIN_BASE + "?isCustom=1&requestMode=0" + "&path=" + WebUtility.UrlEncode(templateUri.PathAndQuery);
                }

                TemplateCacheEntity templateCacheEntity = null;
                
                try
                {


                     templateCacheEntity = TemplateProcess.RequestTemplateContentByUrl(changedUrl);

                }
                catch (WebException)
                {
                    //如果做了切换，则使用老的接口
                    retry++;

                    // Only a WebException from the first request leads to this second try with the
                    // direct URL. Any other exception, or a failure here, goes to the outer catch.
                    templateCacheEntity = TemplateProcess.RequestTemplateContentByUrl(url);
                }


                //获取templateCacheEntity
                if (templateCacheEntity != null)
                {
                    if (!string.IsNullOrEmpty(templateCacheEntity.tempData))
                    {
                        templateContent = templateCacheEntity.tempData;
                        // The single-argument RequestTemplateContentByUrl leaves url unset, so it
                        // is filled here because the list uses it as the key.
                        templateCacheEntity.url = url;
                        GetTemplateContentMode = 3;

                        //写入缓存
                        TemplateProcess.SetTemplateContentMemoryCache("template_" + url, templateContent);

                        //写入本地缓存
                        TemplateProcess.UpdateTemplateLocalCacheList(templateCacheEntity);
                    }
                }

            }
            catch (Exception e)
            {
                logger.Info(string.Format("Get template [{0}] times, error:{1}",retry,e.Message));
                throw e;
            }

            // The false flag decodes; RequestTemplateContentByUrl(newUrl, oldUrl) passes true to
            // encode.
            return Base64Utile.base64enorde(templateContent, false);
        }

        /// <summary>
        /// Both ref parameters are cleared first and come back decoded; customTemplateContent stays
        /// empty for templates without custom data. A memory hit counts only when the code's
        /// _isCustom flag is not "1" or when the custom part is also in memory. Otherwise the
        /// lookup falls through to the list and then to the server.
        /// </summary>
        public  static void GetTemplateContentByCode(string templateCode,string templateVer,ref string templateContent , ref string customTemplateContent)
        {
            customTemplateContent = string.Empty;
            templateContent = string.Empty;

            //获取策略
            string cacheStrategy = TELVOVIO.OpenCloudPrint.Common.Utiles.CachUtile.GetValue("cacheStrategy");
            string TemplateContentURL = System.Configuration.ConfigurationManager.AppSettings["GetTemplateContentCodeURL"];

            string  isCustom=TELVOVIO.OpenCloudPrint.Common.Utiles.CachUtile.GetValue(templateCode + "_isCustom");
            if (!string.IsNullOrEmpty(templateVer))
            {
                // Values are appended without encoding. For code T1 and version 2 the result is
                // <setting>?tempCode=T1&tempVersion=2, and this one string keys both caches and
                // the request.
                TemplateContentURL = TemplateContentURL + "?tempCode=" + templateCode + "&tempVersion=" + templateVer;
            }
            else
            {
                TemplateContentURL = TemplateContentURL + "?tempCode=" + templateCode;
            }
            //如果没开启实时获取模板
            if (cacheStrategy != "RealTime")
            {

                //首先从内存Cache里面读取
                templateContent = GetTemplateContentFromMemory("template_"+TemplateContentURL);
                GetTemplateContentMode = 1;

                // Clearing templateContent when the custom part has expired makes the pair reload
                // from the list or the server instead of mixing a cached standard part with
                // nothing.
                if (!string.IsNullOrEmpty(templateContent) && isCustom == "1")
                {
                    customTemplateContent = GetTemplateContentFromMemory("template_" + TemplateContentURL + "_custom");
                    if (string.IsNullOrEmpty(customTemplateContent))
                    {
                        templateContent = "";
                    }

                }

                //如果获取不到，则从本地硬盘CacheList列表里面获取
                if (string.IsNullOrEmpty(templateContent))
                {
                    TemplateCacheEntity tc = TemplateProcess.GetTemplateContentFromTemplateCacheList(TemplateContentURL);
                    if (tc != null)
                    {
                        templateContent = tc.tempData;
                        customTemplateContent = tc.customTempData;
                        GetTemplateContentMode = 2;
                        // A list hit is copied back into memory and sets the _isCustom flag again,
                        // so the next call for this code can be served from memory.
                        if (!string.IsNullOrEmpty(customTemplateContent))
                        {
                            CachUtile.Add(templateCode + "_isCustom", "1");
                            SetTemplateContentMemoryCache("template_" + TemplateContentURL + "_custom", customTemplateContent);

                        }
                        if (!string.IsNullOrEmpty(templateContent))
                        {
                            SetTemplateContentMemoryCache("template_" + TemplateContentURL, templateContent);

                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(templateContent))
            {
                // Reached when neither cache gave standard content; with RealTime that is every
                // call. RequestTemplateContentByCode throws on a non-200 code, and the exception
                // is not caught here.
                TemplateCacheEntity templateCacheEntity = RequestTemplateContentByCode(TemplateContentURL);
                GetTemplateContentMode = 3;

                //获取templateCacheEntity
                if (templateCacheEntity != null)
                {
                    if (!string.IsNullOrEmpty(templateCacheEntity.customTempData))
                    {
                        customTemplateContent = templateCacheEntity.customTempData;
                        CachUtile.Add(templateCode + "_isCustom", "1");
                        SetTemplateContentMemoryCache("template_" + TemplateContentURL + "_custom", customTemplateContent);

                    }
                    if (!string.IsNullOrEmpty(templateCacheEntity.tempData))
                    {
                        templateContent = templateCacheEntity.tempData;
                        SetTemplateContentMemoryCache("template_"+TemplateContentURL, templateContent);
                        // Only a non-empty standard part decides whether the entity goes to the
                        // list. The entity also carries the custom part, which a later list hit
                        // restores.
                        UpdateTemplateLocalCacheList(templateCacheEntity);

                    }
                }
            }

            templateContent = Base64Utile.base64enorde(templateContent, false);
            customTemplateContent = Base64Utile.base64enorde(customTemplateContent, false);
        }

        
        /// <summary>
        /// Disk hits and server results are both kept in memory under "template_" + newUrl.
        /// </summary>
        public static string GetStandardTemplateContentByUrl(string newUrl,string oldUrl)
        {
            string templateContent = string.Empty;

            string cacheStrategy = TELVOVIO.OpenCloudPrint.Common.Utiles.CachUtile.GetValue("cacheStrategy");

            if (cacheStrategy != "RealTime")
            {
                //首先从内存Cache里面读取
                templateContent = TemplateProcess.GetTemplateContentFromMemory("template_" + newUrl);
                GetTemplateContentMode = 1;

                //如果获取不到，则从本地硬盘CacheList列表里面获取
                if (string.IsNullOrEmpty(templateContent))
                {
                    TemplateCacheEntity tc = TemplateProcess.GetTemplateContentFromTemplateCacheList(newUrl);
                    if (tc != null)
                    {
                        templateContent = tc.tempData;
                        GetTemplateContentMode = 2;
                        SetTemplateContentMemoryCache("template_" + newUrl, templateContent);
                    }
                }
            }

            // oldUrl is used only for the server request; both cache tiers are keyed by newUrl.
            if (string.IsNullOrEmpty(templateContent))
            {
                //NEW URL
                TemplateCacheEntity templateCacheEntity = RequestTemplateContentByUrl(newUrl, oldUrl);
                GetTemplateContentMode = 3;

                //获取templateCacheEntity
                if (templateCacheEntity != null)
                {
                    if (!string.IsNullOrEmpty(templateCacheEntity.tempData))
                    {
                        templateContent = templateCacheEntity.tempData;

                        //写入缓存
                        TemplateProcess.SetTemplateContentMemoryCache("template_" + newUrl, templateContent);

                        //写入本地缓存
                        TemplateProcess.UpdateTemplateLocalCacheList(templateCacheEntity);
                    }
                }
            }

            return Base64Utile.base64enorde(templateContent, false);

        }

        /// <summary>
        /// Converts a code-200 reply into a list entity keyed by the full code URL, with tempData
        /// and cusTempData copied still base64-encoded. Any other code throws an Exception whose
        /// message is code:message, e.g. "500:error".
        /// </summary>
        private static TemplateCacheEntity RequestTemplateContentByCode(string url)
        {
            //接口读取
            string result = HttpClient.GetInfoForUrl(url);

            TemplateInterfaceResponseEntity tre = JsonConvert.DeserializeObject<TemplateInterfaceResponseEntity>(result);

            if (tre.code == 200)
            {
                TemplateCacheEntity tc = new TemplateCacheEntity();
                tc.url = url;
                tc.cacheTime = DateTime.Now.ToString("yyyyMMddhhmmss");
                tc.lastUseTime = DateTime.Now.ToString("yyyyMMddhhmmss");
                tc.tempData = tre.data.tempData;
                tc.customTempData = tre.data.cusTempData;

                return tc;

            }
            else
            {
                throw new Exception(string.Format("{0}:{1}", tre.code, tre.message));
            }
        }

        /// <summary>
        /// 根据Url拉取模板内容
        /// </summary>
        /// <param name="newUrl"></param>
        /// <param name="oldUrl"></param>
        /// <returns></returns>
        private static TemplateCacheEntity RequestTemplateContentByUrl(string newUrl,string oldUrl)
        {
          

            // Both URLs are handed to HttpClient.GetHttpResponse; only a non-empty body produces
            // an entity, and that entity is keyed by newUrl.
            try
            {

                HttpResponseEntiy httpResult = HttpClient.GetHttpResponse(newUrl, oldUrl);

                TemplateCacheEntity tc = null;

                TemplateInterfaceResponseEntity tre = new TemplateInterfaceResponseEntity();

                if (httpResult != null && !string.IsNullOrEmpty(httpResult.ReponseBody))
                {

                    try
                    {
                          tc = new TemplateCacheEntity();
                          tc.url = newUrl;
                          tc.cacheTime = DateTime.Now.ToString("yyyyMMddhhmmss");
                          tc.lastUseTime = DateTime.Now.ToString("yyyyMMddhhmmss");

                          string decodeBase64String = Base64Utile.base64enorde(httpResult.ReponseBody, false);

                          // A "3.0" TemplatePlatform header is copied into the template JSON as a
                          // top-level property: the body is decoded, parsed, extended and encoded
                          // again. The body must decode to a JSON object, and JObject.Add throws
                          // if the property already exists; either error ends in the JDE0000700
                          // exception.
                          if(httpResult.ReponseHeaders.Get("TemplatePlatform")=="3.0")
                          {
                              Newtonsoft.Json.Linq.JObject tempJObject = Newtonsoft.Json.Linq.JObject.Parse(decodeBase64String);
                              tempJObject.Add("TemplatePlatform", "3.0");
                              decodeBase64String = tempJObject.ToString();
                          }
                          tc.tempData = Base64Utile.base64enorde(decodeBase64String, true);

                          
                        return tc;
                    }
                    catch (Exception ee)
                    {
                        throw ee;
                    }

                }

                // This exception, and every other failure in this method, is wrapped by the catch
                // below into the exception "JDE0000700".
                throw new Exception("TemplateInterfaceResponse is null");
                
            }
            catch (Exception e)
            {
                throw new Exception("JDE0000700", e);
            }

        }
        /// <summary>
        /// 根据Url拉取模板内容，新接口，CC提供
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private static TemplateCacheEntity RequestTemplateContentByUrl(string url)
        {
            // The body is stored as tempData unchanged, with url left for the caller. An empty
            // body throws a plain Exception rather than a WebException, so
            // GetCustomTemplateByUrlRetry does not make its second request for it.
            try
            {
                
                string httpResult = HttpClient.GetHttpResponseContent(url);


                if (!string.IsNullOrEmpty(httpResult))
                {
                    TemplateCacheEntity tc = new TemplateCacheEntity();
                    tc.cacheTime = DateTime.Now.ToString("yyyyMMddhhmmss");
                    tc.lastUseTime = DateTime.Now.ToString("yyyyMMddhhmmss");
                    tc.tempData = httpResult;


                    return tc;
                }
                else
                {
                    throw new Exception("Template content is empty");

                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 从内存里面获取模板数据
        /// </summary>
        /// <param name="memoryKey"></param>
        /// <returns></returns>
        private static string GetTemplateContentFromMemory(string memoryKey)
        {
            return TELVOVIO.OpenCloudPrint.Common.Utiles.CachUtile.GetValue(memoryKey);
        }

        /// <summary>
        /// 写入模板数据到缓存里面
        /// </summary>
        /// <param name="key"></param>
        /// <param name="content"></param>
        private static void SetTemplateContentMemoryCache(string key, string content)
        {
            // Template entries are added with 600 as the third CachUtile.Add argument, while the
            // _isCustom flags use the two-argument form.
            TELVOVIO.OpenCloudPrint.Common.Utiles.CachUtile.Add(key, content, 600);
        }

        /// <summary>
        /// 更新本地内存中的模板数据
        /// </summary>
        /// <param name="tce"></param>
        private static void UpdateTemplateLocalCacheList(TemplateCacheEntity tce)
        {
            // An existing entry with the same url is removed and the new one appended, so a
            // refreshed template moves to the end of the list. Errors are logged and not thrown,
            // so a failed list update does not fail the template request.
            string key = tce.url;

            TemplateCacheEntity oldData = templateCacheList.Where(x => x.url == key).FirstOrDefault();

            try
            {
                readerWriterLockSlim.EnterWriteLock();

                if (oldData != null)
                {
                    templateCacheList.Remove(oldData);
                    templateCacheList.Add(tce);

                }
                else
                {
                    templateCacheList.Add(tce);
                
                }
            }
            catch (Exception e)
            {
                logger.Error("UpdateTemplateLocalCache error:" + e.Message);
                
            }
            finally
            {
                readerWriterLockSlim.ExitWriteLock();
            }

        }


        public void InitialCacheList()
        {
            // Replaces the shared list with the entries TemplateCacheFileProcess reads from the
            // cache file.
            templateCacheList = TemplateCacheFileProcess.GetTemplateLocalCacheList();
        }

        /// <summary>
        /// Writes the local cache list to the cache file.
        /// </summary>
        public static void PersistLocalCacheData()
        {
            List<TemplateCacheEntity> list;
            readerWriterLockSlim.EnterReadLock();
            try
            {
                // The list is copied under the read lock and the file is written after the lock is
                // released, so list updates do not wait on disk I/O.
                list = templateCacheList.ToList();
            }
            finally
            {
                readerWriterLockSlim.ExitReadLock();
            }
            TemplateCacheFileProcess.WriteCacheFile(list);
        }



        /// <summary>
        /// 获取本地缓存(一期,通过文件持久化存储)
        /// </summary>
        /// <returns></returns>
        private static TemplateCacheEntity GetTemplateContentFromTemplateCacheList(string key)
        {
            // Returns the list's own entity after stamping its lastUseTime under the write lock;
            // null means a miss.
            TemplateCacheEntity tce=templateCacheList.Where(x => x.url == key).FirstOrDefault();
            if (tce != null)
            {
                try
                {
                    readerWriterLockSlim.EnterWriteLock();
                    tce.lastUseTime = DateTime.Now.ToString("yyyyMMddhhmmss");
                }
                catch (Exception e)
                {

                    logger.Error("GetTemplateContentFromTemplateCache error:" + e.Message); 
               
                }
                finally
                {
                    readerWriterLockSlim.ExitWriteLock();
                }
 
                
            }

            return tce;
        }

        private static bool CheckTemplateUrl(string str)
        {
            try
            {
                // new Uri(string) accepts only absolute URIs, so a relative path such as /a/b is
                // logged and reported as false.
                new Uri(str);
                return true;
            }
            catch (Exception e)
            {
                logger.Error("Url string error," + e.Message);
                return false;

            }




        }

        private static string ChangeTempLateUrlHost(string url)
        {
            // The fixed host name is swapped for the storage host only when the
            // IsReplaceDomainName setting converts to true; every occurrence in the string is
            // replaced.
            if (Convert.ToBoolean(ConfigurationUtil.IsReplaceDomainName) && url.Contains("storage.imagecdn.example"))
            {
                url = url.Replace("storage.imagecdn.example", "storage.cloudprint.example");
            }

            return url;
        }
    }
}

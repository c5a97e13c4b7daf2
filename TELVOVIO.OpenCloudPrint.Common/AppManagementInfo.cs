/*
 * Resolves the application's folders, files and identity values, creating resource folders and
 * empty files whenever a path getter is read so callers can use the path at once. GetUUID keeps
 * one install ID in step between a stored dictionary entry and the registry. The appkey/PIN
 * relation list is read through a cache entry named "relations" that falls back to relations.json,
 * and UpdateRelationsAppkeyAndPin rewrites both the cache and the file. GetFingerPrint hashes the
 * executable named by GetAppSignPath, and most failures are logged through the shared static
 * logger instead of thrown.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Newtonsoft.Json;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using Newtonsoft.Json.Linq;
using TELVOVIO.OpenCloudPrint.DataAccess;
using TELVOVIO.OpenCloudPrint.DataAccess.Entities;
using System.Linq;
using System.Configuration;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.Interfaces;

namespace TELVOVIO.OpenCloudPrint.Common
{
    public class AppManagementInfo
    {
        /// <summary>
        /// The logger configuration is loaded from the Config folder under the application base
        /// directory and is shared by every static member of this class.
        /// </summary>
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), "");
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The executable whose bytes GetFingerPrint hashes; it is expected beside the running
        /// assembly.
        /// </summary>
        public static string GetAppSignPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JD打印组件.exe");

        /// <summary>
        /// Reconciles the stored "UUID" dictionary entry with the registry copy. A new GUID goes to
        /// both when neither exists, and the missing side is filled from the other when only one
        /// exists. When both exist, the registry value wins. On an exception it logs and returns
        /// whatever was assigned so far, which may be empty.
        /// </summary>
        public static string GetUUID()
        {
            var uuid = string.Empty;
            try
            {
                DictManager dictManager = new DictManager();
                var dictInfo = dictManager.GetList().FirstOrDefault(x => x.name == "UUID");
                var uuidCurrent = RegistryKeyUtile.GetUUID();
                if (dictInfo == null && string.IsNullOrEmpty(uuidCurrent))
                {
                    // The "N" format gives 32 hex digits with no hyphens.
                    uuid = Guid.NewGuid().ToString("N");
                    DictEntity uuidDict = new DictEntity("UUID", uuid, "组件注册码");
                    dictManager.Insert(uuidDict);
                    RegistryKeyUtile.SetUUID(uuid);
                    return uuid;
                }
                else if (dictInfo == null && uuidCurrent != null)
                {
                    uuid = uuidCurrent;
                    DictEntity uuidDict = new DictEntity("UUID", uuid, "组件注册码");
                    dictManager.Insert(uuidDict);
                    return uuid;
                }
                else if (dictInfo != null && string.IsNullOrEmpty(uuidCurrent))
                {
                    uuid = dictInfo.value;
                    RegistryKeyUtile.SetUUID(uuid);
                    return uuid;
                }
                else if (dictInfo != null && !string.IsNullOrEmpty(uuidCurrent))
                {
                    // When both copies exist but differ, the registry value overwrites the stored
                    // entry, so the registry is the source of truth.
                    uuid = uuidCurrent;
                    if (dictInfo.value != uuidCurrent)
                    {
                        dictInfo.value = uuid;
                        dictManager.Update(dictInfo);
                    }
                    return uuid;
                }

            }
            catch (Exception ex)
            {
                logger.Error("Get uuid error:" + ex.Message);
            }
            return uuid;
        }

        /// <summary>
        /// 从文件读取JD方AppKey和PIN的对应关系数据
        /// </summary>
        /// <returns></returns>
        public static string GetRelationsAppkeyAndPin()
        {
            // The cache is consulted outside the try; any non-empty cached value is returned
            // without reading the file.
            string pinS = CachUtile.GetValue("relations");
            try
            {
                if (!string.IsNullOrEmpty(pinS)) return pinS;
                string path = GetResourceAppkeyPinRelationFilePath;

                // A freshly created relations.json is empty, so nothing is cached and the null or
                // empty cached value is returned.
                string pinAppkey = FileHelper.GetContentByPath(path);
                if (!string.IsNullOrEmpty(pinAppkey))
                {
                    CachUtile.Add("relations", pinAppkey);
                    return pinAppkey;
                }
            }
            catch (Exception er)
            {
                logger.Error("Get request PIN error " + er.Message);
            }
            return pinS;
        }

        /// <summary>
        /// 更新操作
        /// </summary>
        /// <param name="pinAppkey"></param>
        public static void UpdateRelationsAppkeyAndPin(string pinAppkey)
        {
            // Merges pinAppkey into the JSON array of relations. A file written less than 300
            // seconds ago is extended, and an older one is replaced by a list holding only the new
            // entry. For example, with ["a"] written two minutes ago, passing "b" stores
            // ["a","b"]; ten minutes ago, it stores ["b"].
            if (!string.IsNullOrEmpty(pinAppkey))
            {
                JArray jarray = new JArray();

                var dataStr = GetRelationsAppkeyAndPin();
                if (!string.IsNullOrEmpty(dataStr))
                {
                    JArray oldArray = JArray.Parse(dataStr);
                    // A list that is exactly this one entry needs no write.
                    if (oldArray.Count == 1 && oldArray[0].ToString() == pinAppkey)
                        return;
                    var fileInfo = FileHelper.GetFileInfo(GetResourceAppkeyPinRelationFilePath);
                    // The file's age is measured from its last write time against local time, so
                    // every rewrite restarts the 300-second window.
                    TimeSpan ts = DateTime.Now - fileInfo.LastWriteTime;
                    if (!oldArray.Values<string>().Contains(pinAppkey))
                    {
                        if (ts.TotalSeconds < 300)
                        {
                            oldArray.Add(pinAppkey);
                            jarray = oldArray;
                        }
                        else
                        {
                            jarray.Add(pinAppkey);
                        }
                    }
                    else
                    {
                        // An entry already present is written again as a one-entry list only once
                        // the file is older than 300 seconds. Otherwise jarray stays empty and
                        // nothing is written.
                        if (ts.TotalSeconds > 300)
                        {
                            jarray.Add(pinAppkey);
                        }
                    }
                }
                else
                {
                    jarray.Add(pinAppkey);
                }

                if (jarray.Count > 0)
                {
                    var appRePin = JsonConvert.SerializeObject(jarray);
                    // The cache and the file are updated together, so the next
                    // GetRelationsAppkeyAndPin returns the new list.
                    CachUtile.Add("relations", appRePin);
                    FileHelper.ReWriteFileContent(GetResourceAppkeyPinRelationFilePath, appRePin);
                }
            }
        }

        /// <summary>
        /// Returns the raw text of notification.json; this is empty when the file was just created
        /// or when the read failed.
        /// </summary>
        public static string GetNotificationInfo()
        {
            // Read requested file
            string value = "";

            try
            {
                string path = GetNotificationStatusFile;
                value = FileHelper.GetContentByPath(path);
                return value;
            }

            catch (Exception er)
            {
                logger.Error("Get notification status error " + er.Message);
            }

            return value;
        }

        public static byte[] GetFingerPrint()
        {
            // The whole file is read into memory with no catch here, so a missing executable
            // throws to the caller. SHA-256 yields 32 bytes.
            byte[] input = File.ReadAllBytes(GetAppSignPath);
            SHA256Managed sha256 = new SHA256Managed();
            sha256.ComputeHash(input);
            return sha256.Hash;
        }

        /// <summary>
        /// Null when the "Version" app setting is absent.
        /// </summary>
        public static string GetAppVersion => ConfigurationManager.AppSettings["Version"]?.ToString();

        /// <summary>
        /// Each read creates the Resources folder if it is missing, and the folders below build on
        /// this guarantee.
        /// </summary>
        public static string GetResourcesDir
        {
            get
            {
                string resDir = Path.Combine(GetBaseDir(), "Resources");
                if (!Directory.Exists(resDir))
                {
                    Directory.CreateDirectory(resDir);
                }

                return resDir;
            }
        }

        private static string GetBaseDir()
        {
            DirectoryInfo baseDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            return baseDir.FullName;
        }

        public static string GetResourceImage
        {
            get
            {
                // The trailing separator lets callers append file names directly; this also holds
                // for tempFiles and templates.
                string resDir = GetResourcesDir + "\\images\\";
                if (!Directory.Exists(resDir))
                {
                    Directory.CreateDirectory(resDir);
                }

                return resDir;
            }
        }

        public static string GetResourceTempFileFolder
        {
            get
            {
                string resDir = GetResourcesDir + "\\tempFiles\\";
                if (!Directory.Exists(resDir))
                {
                    Directory.CreateDirectory(resDir);
                }

                return resDir;
            }
        }

        public static string GetResourceTemplate
        {
            get
            {
                string resDir = GetResourcesDir + "\\templates\\";
                if (!Directory.Exists(resDir))
                {
                    Directory.CreateDirectory(resDir);
                }

                return resDir;
            }
        }

        /// <summary>
        /// Neither this path nor the cache file path below is created here; only their parent
        /// templates folder is.
        /// </summary>
        public static string GetResourceTemplateMapping => Path.Combine(GetResourceTemplate, "mappings");

        public static string GetResourceTemplateCacheFile => Path.Combine(GetResourceTemplate, "tmpcntmp");

        public static string GetResourceAppkeyPinRelationFilePath
        {
            get
            {
                string path = GetResourcesDir + "\\relations.json";
                if (!File.Exists(path))
                {
                    // Creates an empty file; disposing the returned stream closes the handle
                    // before the path is handed out.
                    using (File.Create(path))
                    {
                    }
                }
                return path;
            }
        }

        public static string GetNotificationStatusFile
        {
            get
            {
                string path = GetResourcesDir + "\\notification.json";
                if (!File.Exists(path))
                {
                    using (File.Create(path))
                    {
                    }
                }

                return path;
            }
        }


        public static string GetLogFilePath
        {
            get
            {
                // Unlike the resource folders, this log folder is not created on access.
                string pathDir = Path.Combine(GetBaseDir(), "Log", "Info");
                return pathDir;
            }
        }
    }
}

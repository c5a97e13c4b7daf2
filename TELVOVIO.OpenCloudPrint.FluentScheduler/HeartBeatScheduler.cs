/*
 * Sends a periodic heartbeat describing this machine and client to a configured server and acts on
 * the reply. Execute gathers machine details and stored notification states into a
 * HeartbeatEntity, serializes it to JSON and signs it with AppSignCalculator. GetRequestUrl turns
 * the signature fields into query parameters, and GetHeartbeatResponse does the POST. The JSON
 * reply sets the AutoUpdater fields and may start an update, sets the cached showIdentify flag,
 * and may start notifications through NotificationManager. Failures inside Execute are caught and
 * logged.
 */
using FluentScheduler;
using TELVOVIO.OpenCloudPrint.Common;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.Model;
using TELVOVIO.OpenCloudPrint.NotificationPush;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace TELVOVIO.OpenCloudPrint.FluentScheduler
{
    public class HeartBeatScheduler : IJob
    {
        /// <summary>
        /// Shared by all instances; log settings come from Config\log4net.config under the
        /// application base directory.
        /// </summary>
        private readonly static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        private readonly static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        void IJob.Execute()
        {
            try
            {
                logger.Info("...");
                // The UUID is cached after the first lookup, so later beats reuse it instead of
                // calling AppManagementInfo.GetUUID again.
                var uuid = CachUtile.GetValue("UUID");
                if (string.IsNullOrEmpty(uuid))
                {
                    uuid = AppManagementInfo.GetUUID();
                    CachUtile.Add("UUID", uuid);
                }
                var heartbeat = new HeartbeatEntity();
                heartbeat.UUID = uuid;
                heartbeat.PrintLoc = ConfigurationManager.AppSettings["PrintLoc"]?.ToString();
                heartbeat.PcName = MachineInfoUtile.GetMachineName();
                heartbeat.OsName = MachineInfoUtile.GetOsVersion();
                heartbeat.CpuName = MachineInfoUtile.GetCpuName();
                heartbeat.CpuID = MachineInfoUtile.GetCpuId();
                heartbeat.IpAddress = MachineInfoUtile.GetIpAddress();
                heartbeat.MacAddress = MachineInfoUtile.GetMacAddress();
                heartbeat.ClientVersion = MachineInfoUtile.GetClientVersion();

                // Milliseconds since the Unix epoch, as a decimal string.
                heartbeat.heartbeatTime = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString();
                heartbeat.relations = AppManagementInfo.GetRelationsAppkeyAndPin();
                heartbeat.needNotice = "1";
                // Stored notification info is a JSON list of NotificationEntity. It is parsed here
                // and kept in oldNotiInfos so that the notification step below can honour entries
                // marked noDisplay.
                var noticeInfo = AppManagementInfo.GetNotificationInfo();
                List<NotificationEntity> oldNotiInfos = null;
                if (!string.IsNullOrEmpty(noticeInfo))
                {
                    try
                    {

                        // A parse failure is only logged; the heartbeat still goes out, without
                        // notificationStatus.
                        oldNotiInfos = JsonConvert.DeserializeObject<List<NotificationEntity>>(noticeInfo);
                        var notificationStatusList = new List<String>();
                        foreach (var notiInfos in oldNotiInfos)
                        {
                            // Union merges the statuses without duplicates; for example, ["a","b"]
                            // and ["b","c"] give ["a","b","c"], which is sent as one JSON array
                            // string.
                            notificationStatusList = notificationStatusList.Union(notiInfos.status).ToList();
                        }
                        heartbeat.notificationStatus = JsonConvert.SerializeObject(notificationStatusList);
                        logger.Debug("Report notification status:"+heartbeat.notificationStatus);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex.Message);
                    }

                }

                var source = JsonConvert.SerializeObject(heartbeat);
                logger.Debug("Heartbeat info==>" + source);
                // The signer is keyed on the UUID and client version and reads
                // AppManagementInfo.GetAppSignPath. Its result must hold the uuid, version,
                // timestamp, sign and cipher keys that GetRequestUrl reads.
                var sign = new AppSignCalculator(uuid, heartbeat.ClientVersion, AppManagementInfo.GetAppSignPath);
                var dict = sign.Calculate(source);
                var requestUrl = this.GetRequestUrl(dict);
                // An empty reply makes JObject.Parse throw, which ends the beat in the outer
                // catch.
                var resMsg = GetHeartbeatResponse(requestUrl, source);
                logger.Debug(resMsg);
                JObject resJson = JObject.Parse(resMsg);
                var resCode = resJson["status"]?.ToString();
                var updateVersion = resJson["version"]?.ToString();
                var updateUrl = resJson["url"]?.ToString();
                var updateNotes = resJson["attachment"]?.ToString();
                // These fields are set from every reply, so a reply that lacks them sets them to
                // null.
                AutoUpdaterDotNET.AutoUpdater.UpdateVersion = updateVersion;
                AutoUpdaterDotNET.AutoUpdater.AppDownloadUrl = updateUrl;
                AutoUpdaterDotNET.AutoUpdater.UpdateNotes = updateNotes;
                if (!string.IsNullOrEmpty(updateVersion))
                {
                    switch (resCode)
                    {
                        // A forced update is started only when the offered version differs from
                        // the running one.
                        case "202":
                            //强制更新
                            if (heartbeat.ClientVersion != updateVersion)
                            {
                                AutoUpdaterDotNET.AutoUpdater.ReportErrors = false;
                                AutoUpdaterDotNET.AutoUpdater.Start(false);
                            }
                            break;
                        // This case starts the updater with true and does not compare versions.
                        case "400":
                            //更新下载失败
                            AutoUpdaterDotNET.AutoUpdater.ReportErrors = false;
                            AutoUpdaterDotNET.AutoUpdater.Start(true);
                            break;
                        default:
                            logger.Info(resCode+":"+resJson["message"]?.ToString());
                            break;
                    }
                }
                else
                {
                    logger.Debug("HBS no updateVersion:" + resMsg);
                }

                // The flag is cached with 360 as its third argument; a missing or empty value
                // falls back to "2".
                if (!string.IsNullOrEmpty(resJson["showIdentify"]?.ToString()))
                {
                    CachUtile.Add("showIdentify", resJson["showIdentify"]?.ToString(), 360);
                }
                else
                {
                    CachUtile.Add("showIdentify", "2", 360);
                }
                // Only an array value is processed. Each item needs id, path, link, duration and
                // isRepeat; a missing field throws, and the catch below logs it and skips the
                // remaining items.
                if (resJson.ContainsKey("notificationPluginVos") && resJson["notificationPluginVos"].Type == JTokenType.Array)
                {
                    try
                    {
                        var jarray = (JArray)resJson["notificationPluginVos"];
                        if (jarray.Count > 0)
                        {
                            foreach (var item in jarray)
                            {
                                var Id = item["id"].ToString();
                                var Path = item["path"].ToString();
                                var Link = item["link"].ToString();
                                var Duration = item["duration"].ToString();
                                var IsRepeat = item["isRepeat"].ToString();
                                if (!string.IsNullOrEmpty(Id) && !string.IsNullOrEmpty(Path))
                                {
                                    var noDisplay = "0";
                                    // An item whose id the stored info marks with noDisplay "1" is
                                    // not shown again.
                                    if(oldNotiInfos!=null)
                                    foreach (var notiInfos in oldNotiInfos)
                                    {
                                        if(notiInfos.id==Id && notiInfos.noDisplay=="1")
                                        {
                                            noDisplay = "1";
                                            break;
                                        }
                                    }
                                    if (noDisplay != "1")
                                    {
                                        var heartbeatHost = ConfigurationManager.AppSettings["HearbeatUrl"];
                                        // The notification path replaces the /heartbeat segment of
                                        // the configured URL; for example, host/api/heartbeat?x=1
                                        // with path /note/5 becomes host/api/note/5?x=1.
                                        Path = heartbeatHost.Replace("/heartbeat", Path);
                                        string preResult = HttpClient.GetInfoForUrl(Path);
                                        logger.Debug("Pre connect result:"+preResult);
                                        // The pre-fetch of the path must succeed. An empty result,
                                        // or one containing "code":-1, means the notification is
                                        // not started.
                                        if (!string.IsNullOrEmpty(preResult) && !preResult.Contains("\"code\":-1"))
                                        {
                                            NotificationManager.Start(Id, Link, Path, Duration, IsRepeat);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        logger.Error("Notification proccess error:" + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("HBS error:"+ex.Message);
            }
        }
       
        /// <summary>
        /// 获取心跳接口的返回消息
        /// </summary>
        /// <param name="url"></param>
        /// <param name="body"></param>
        /// <returns></returns>
        private string GetHeartbeatResponse(string url, string body)
        {
            // Posts the body as UTF-8 JSON and returns the response text. Expect100Continue is off
            // so the body is sent without waiting for a 100 reply, and KeepAlive is off so the
            // connection is not kept open.
            try
            {
                HttpWebRequest _request = (HttpWebRequest)WebRequest.Create(url);
                _request.ServicePoint.Expect100Continue = false;
                _request.Method = "POST";
                _request.KeepAlive = false;
                _request.ContentType = "application/json";
                using (Stream requestStream = _request.GetRequestStream())
                {
                    byte[] data = Encoding.UTF8.GetBytes(body);
                    requestStream.Write(data, 0, data.Length);
                    requestStream.Close();
                }
                var httpResponse = _request.GetResponse();
                var responseStream = httpResponse.GetResponseStream();
                StreamReader streamReader = null;
                try
                {
                    streamReader = new StreamReader(responseStream);
                    return streamReader.ReadToEnd();
                }
                finally
                {
                    if (streamReader != null) streamReader.Close();
                    if (responseStream != null) responseStream.Close();
                }
            }
            catch (System.Net.WebException ex)
            {

                // An HTTP error status still carries a body, which is returned so the caller can
                // read the status and message from it. With no response at all, such as on a
                // connection failure, the result is an empty string.
                var httpWebResponse=ex.Response as HttpWebResponse;
                if (httpWebResponse == null)
                {
                    logger.Error(ex.Message ?? "");
                    return "";
                }
                using (var stream = new StreamReader(httpWebResponse.GetResponseStream()))
                {
                    return stream.ReadToEnd();
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex.Message ?? "");
                return "";
            }
        }
        /// <summary>
        /// 获取请求链接
        /// </summary>
        /// <param name="dict"></param>
        /// <returns></returns>
        private string GetRequestUrl(IDictionary<string, string> dict)
        {
            // Parameters begin with "&", so the configured HearbeatUrl must already contain a
            // query part. A "+" in sign or cipher would be read as a space in a query string, so
            // it is escaped; for example, ab+c becomes ab%2Bc, and other characters are left as
            // they are.
            string requestUrl = string.Format(ConfigurationManager.AppSettings["HearbeatUrl"] +
                 "&uuid=" + dict["uuid"] +
                 "&version=" + dict["version"] +
                 "&timestamp=" + dict["timestamp"] +
                 "&sign=" + dict["sign"].Replace("+", "%2B") +
                 "&cipher=" + dict["cipher"].Replace("+", "%2B"));
            return requestUrl;
        }
        /// <summary>
        /// 打印日志上传到云存储
        /// </summary>
        private void UploadPrintLog()
        {
            // Runs on a background task, so the caller does not wait for the download or the
            // upload.
            Task.Factory.StartNew(() =>
            {
                string timeuuid = "";
                try
                {
                    // A failed fetch is ignored and leaves timeuuid empty, so nothing is uploaded.
                    timeuuid = HttpClient.GetInfoForUrl("https://app-download.example/appSettings/uuid.txt");
                }
                catch
                {

                }

                if (!string.IsNullOrEmpty(timeuuid))
                {
                    var timeuuidArr = timeuuid.Split(',');
                    var uuid = AppManagementInfo.GetUUID();
                    // The text is comma separated and needs at least three fields. The first field
                    // must equal this machine's UUID, and the second names the log file; for
                    // example, with UUID X, the text X,app.log,1 uploads app.log.
                    if (timeuuidArr.Length > 2 && timeuuidArr[0] == uuid)
                    {
                        var file = Path.Combine(AppManagementInfo.GetLogFilePath, timeuuidArr[1]);
                        if (File.Exists(file))
                        {
                            // A GUID in compact N format is appended to the file name, so each
                            // upload gets a distinct object name.
                            HttpClient.UploadCloudOss(file, timeuuidArr[1] + Guid.NewGuid().ToString("N"));
                        }
                    }
                }
            });
        }
    }
}

/*
 * Delivers print logs to a remote gateway and keeps a local backlog of any that fail to send.
 * SendLog posts each log in the background with up to three attempts. After the third failure, the
 * log is appended as an encoded line to sys.log under Log\sys. StartAsync loops until cancelled:
 * it replays every file in that folder line by line and rewrites each file with only its unsent
 * tail. SysLogSaveAs renames sys.log to a GUID name once it passes a size limit, and the replay
 * loop still picks that file up.
 */
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Interfaces.Logging;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Configuration;
using System.Threading.Tasks;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print
{
    public class SmartlogService : ISmartlog
    {
        /// <summary>
        /// Folder shared by the writer side (SendLog, SysLogSaveAs) and the replay loop in
        /// StartAsync, which processes every file here whatever its name.
        /// </summary>
        string SmartLogPath = AppDomain.CurrentDomain.BaseDirectory + "\\Log\\sys\\";

        #region 同步Log
        /// <summary>
        /// 同步Log
        /// </summary>
        /// <returns></returns>
        public Task StartAsync()
        {
            // Each call replaces the source; cancelling it logs a warning through the registered
            // callback and ends the loop after the current pass.
            CancellationTokenSource = new CancellationTokenSource();
            var token = CancellationTokenSource.Token;
            token.Register(() =>
            {
                logger.Warn("SL service Stopped!");
            });
            var info = new DirectoryInfo(SmartLogPath);
            if (!info.Exists)
            {
                info.Create();
            }

            // Runs synchronously, so the returned task is already completed and the caller's
            // thread is held until cancellation.
            while (!CancellationTokenSource.IsCancellationRequested)
            {
                // Oldest files are replayed first.
                var files = info.GetFiles().OrderBy(r => r.CreationTime).ToList();
                if (files.Count > 0)
                {
                    try
                    {
                        foreach (var f in files)
                        {
                            var lines = new List<string>(File.ReadAllLines(f.FullName));

                            using (StreamReader reader = new StreamReader(f.FullName, Encoding.UTF8))
                            {
                                string lineTxt = string.Empty;
                                // Stops at end of file or at the first empty line; lines after a
                                // blank line stay in the copy and are written back unsent.
                                while (!string.IsNullOrEmpty(lineTxt = reader.ReadLine()))
                                {
                                    // Each line goes through base64enorde with false before
                                    // sending, while SendLog stored it with true.
                                    string lineMsg = Base64Utile.base64enorde(lineTxt, false);
                                    var reply = GatewayUtils.SendPrintLogAsync(ConfigurationManager.AppSettings["PrintLogGatewayBaseUrl"], ConfigurationManager.AppSettings["ServiceDomain"], lineMsg, 1).GetAwaiter().GetResult();
                                    // A send counts as successful only when the reply is non-empty
                                    // and lacks "error_response"; otherwise the rest of the file
                                    // waits for the next pass.
                                    if (!string.IsNullOrEmpty(reply) && !reply.Contains("error_response"))
                                    {
                                        //发送成功 删除
                                        lines.RemoveAt(0);
                                    }
                                    else break;
                                }
                            }
                            //写入剩余的文件
                            if (lines.Count > 0)
                                File.WriteAllLines(f.FullName, lines.ToArray());
                            else
                                f.Delete();
                        }

                        //删除大于1天的
                        var deletelies = info.GetFiles().Where(r => r.CreationTime <= DateTime.Now.Subtract(TimeSpan.FromDays(1))).ToList();
                        // Runs after the send pass and removes files created at least one day ago,
                        // even ones that still hold unsent lines.
                        if (deletelies.Count > 0)
                        {
                            foreach (var f in deletelies)
                            {
                                f.Delete();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception skips the remaining files for this pass; they are tried
                        // again on the next one.
                        logger.Error("sys error " + ex.Message);
                    }
                }
                // SLTimeSpan is in milliseconds; the default 18000000 ms is 5 hours between
                // passes.
                Thread.Sleep(Convert.ToInt32((string.IsNullOrEmpty(ConfigurationManager.AppSettings["SLTimeSpan"]) ? "18000000" : ConfigurationManager.AppSettings["SLTimeSpan"])));
            }
            return Task.CompletedTask;
        }
        #endregion

        #region LOG
        /// <summary>
        /// Static, so every instance shares one logger.
        /// </summary>
        static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config")), AppDescriptor.AppName);
        static ILog logger = log4NetFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Null until StartAsync has run.
        /// </summary>
        CancellationTokenSource CancellationTokenSource;
        #endregion

        /// <summary>
        /// Returns at once; when the flag is off nothing is sent or stored.
        /// </summary>
        public void SendLog(PrintLog log)
        {
            if (GetSendLogFlag())
                Task.Factory.StartNew(() =>
                {
                    int i = 0;
                    string logNm = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log\\sys\\", "sys.log");
                    if (!Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log\\sys\\")))
                    {
                        Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log\\sys\\"));
                    }

                    try
                    {
                        string sendMsg = JsonConvert.SerializeObject(log);
                        // Attempt index i (0, 1, 2) is passed to the gateway. Three failures go:
                        // i=1, sleep; i=2, sleep; i=3, append to sys.log and stop.
                        do
                        {
                            logger.Debug("SLService...");
                            var reply = GatewayUtils.SendPrintLogAsync(ConfigurationUtil.PrintLogUrl, ConfigurationUtil.ServiceDomain, sendMsg, i).GetAwaiter().GetResult();

                            if (string.IsNullOrEmpty(reply) || reply.Contains("error_response"))
                            {
                                i++;
                                if (i == 3) //3次后写入文件
                                {
                                    System.IO.File.AppendAllText(logNm, Base64Utile.base64enorde(sendMsg, true) + Environment.NewLine);
                                    break;
                                }
                                Thread.Sleep(1000);
                            }
                            else
                            {
                                break;
                            }

                            // Reached only after a failed attempt that still has retries left,
                            // since success breaks out first.
                            logger.Info("SLS status:" + reply);
                        } while (i < 3);
                    }
                    catch (Exception ex)
                    {
                        logger.Error("SL error" + ex.Message);
                        // The ';' trim means an empty extend becomes just the exception message.
                        log.extend = (log.extend + ";" + ex.Message).Trim(';');
                        string sendMsg = JsonConvert.SerializeObject(log);

                        // Rotating before the append puts the new entry in a file under the size
                        // limit.
                        SysLogSaveAs(logNm);
                        System.IO.File.AppendAllText(logNm, Base64Utile.base64enorde(sendMsg, true) + Environment.NewLine);
                    }
                    // Runs after every send, successful or not.
                    SysLogSaveAs(logNm);
                });
        }

        private void SysLogSaveAs(string logNm)
        {
            try
            {
                if (File.Exists(logNm))
                {
                    //sys文件超过上限  修改文件名
                    FileInfo f = new FileInfo(logNm);
                    // SysLogSize is in bytes; the default 10737418240 is 10 GiB.
                    if (f.Length >= Convert.ToInt64(!string.IsNullOrEmpty(ConfigurationManager.AppSettings["SysLogSize"]) ? ConfigurationManager.AppSettings["SysLogSize"] : "10737418240"))
                    {
                        // The GUID name has no extension but stays in the replay folder, so
                        // StartAsync still sends its lines.
                        File.Move(logNm, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log\\sys\\", Guid.NewGuid().ToString("N")));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Log error " + ex.Message);
            }
        }

        /// <summary>
        /// True only when EnableSmartlog is exactly "1".
        /// </summary>
        public bool GetSendLogFlag()
        {
            bool retbool = false;
            if (ConfigurationUtil.EnableSmartlog == "1")
                retbool = true;
            return retbool;
        }
    }
}

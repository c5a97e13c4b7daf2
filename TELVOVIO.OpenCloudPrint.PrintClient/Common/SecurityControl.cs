/*
 * Turns encrypted print data into plain text, fetching a per-token AES key from a remote secret
 * service when needed. DecryptPrintData splits the input on '.' and takes the key either from the
 * cache or by token lookup. On a cache miss, GetSecret calls GetSecretFromInnerService, which
 * signs the request body, builds the URL with GetRequestUrl and posts it through
 * HttpRequestSecret. Fetched keys are cached under their token, so later calls with that token
 * skip the network until the entry expires. Failures surface as PrintException with JDE-prefixed
 * codes.
 */
using TELVOVIO.OpenCloudPrint.Common;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.Model;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.exception;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Common
{
    public class SecurityControl
    {
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 解密打印数据
        /// </summary>
        /// <param name="printdata"></param>
        /// <returns></returns>
        public static string DecryptPrintData(string printdata)
        {
            string data = "";
            string token = ""; //测试数据时是静态数据，沙箱环境可以解析静态数据，实际运行时是动态数据
            try
            {
                // One segment means data without a token, and two mean data plus token; "a.b.c"
                // gives three and fails with JDE0002000. An empty input gives one empty segment
                // and stops at the emptiness check below. A null input throws on Split and is
                // wrapped as JDE000x000.
                var arrays = printdata.Split('.');
                switch (arrays.Length)
                {
                    case 1:
                        data = arrays[0];
                        break;
                    case 2:
                        data = arrays[0];
                        token = arrays[1];
                        break;
                    default:
                        throw new PrintException("JDE0002000");
                }

                if (string.IsNullOrEmpty(data)) throw new PrintException("JDE0001000","打印数据不能为空");
                if (String.IsNullOrEmpty(token))
                {
                    try
                    {
                        // With one segment, printdata equals data, so the whole input is
                        // decrypted. The key is the cached value under "sug" passed through
                        // AsciiChangerUtile.AsciiToStr, and any failure here becomes JDE0003000.
                        return AESUtile.Decrypt(printdata, AsciiChangerUtile.AsciiToStr(CachUtile.GetValue("sug")));
                    }
                    catch (Exception ex)
                    {
                        throw new PrintException("JDE0003000", ex);
                    }
                }
                else
                {
                    // The cache is keyed by the raw token. A miss or empty value triggers a remote
                    // fetch, and if the key is still empty the call fails with JDE0006004.
                    var secret = CachUtile.GetValue(token); //换成原来的token
                    if (string.IsNullOrEmpty(secret))
                    {
                        secret = GetSecret(token);
                    }
                    if (!string.IsNullOrEmpty(secret))
                    {
                        try
                        {
                            // The stored secret is Base64 text and is decoded before use. The
                            // debug line's arguments are evaluated whatever the log level, so a
                            // result that is not JSON object text throws in JObject.Parse and is
                            // reported as JDE0006003.
                            var rs = AESUtile.Decrypt(data, Base64Utile.Base64Decode(secret));
                            logger.Debug(string.Format("Token decrypt data:{0}{1}",Environment.NewLine, JObject.Parse(rs)));
                            return rs;
                        }
                        catch (Exception ex)
                        {
                            throw new PrintException("JDE0006003", ex);
                        }
                    }
                    else
                    {
                        throw new PrintException("JDE0006004");
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions whose message starts with "JDE" are rethrown unchanged so their code
                // survives; anything else is wrapped under JDE000x000.
                if (ex.Message.StartsWith("JDE"))
                    throw ex;
                throw new PrintException("JDE000x000", ex);
            }
        }

        private static string GetSecret(string token)
        {
            logger.Debug("Begin request secret:" + token);
            string key = string.Empty;
            JObject secretObj = JObject.Parse(GetSecretFromInnerService(token));
            if(secretObj != null)
            {
                key = secretObj["key"]?.ToString();
                if (secretObj["ttl"] != null)
                {
                    try
                    {
                        // The ttl is divided by 1000 with integer truncation before caching:
                        // 3600000 gives 3600, and 1500 gives 1. A non-numeric ttl, or one whose
                        // quotient overflows Int32, is only logged. In that case the key is still
                        // returned but not cached, so the next call fetches it again.
                        var ttlTemp = Convert.ToInt64(secretObj["ttl"]?.ToString());
                        long ttl = ttlTemp / 1000;
                        CachUtile.Add(token, key, Convert.ToInt32(ttl));
                    }
                    catch (Exception ex)
                    {
                        logger.Error("TTL[" + secretObj["ttl"]?.ToString() + "] error:" + ex.Message);
                    }
                }
                logger.Debug("Token:" + token + " => Key received:" + !string.IsNullOrEmpty(key));
            }
            return key;
        }

        private static string GetSecretFromInnerService(string token)
        {
            try
            {
                var secretEntity = new PrintSecretEntity();
                secretEntity.Token = token;
                var data = JsonConvert.SerializeObject(secretEntity);
                // Calculate returns the dictionary that GetRequestUrl reads for uuid, version,
                // timestamp, sign and cipher. A missing entry throws KeyNotFoundException, which
                // the catch below wraps as JDE0006002.
                var signcal = new AppSignCalculator(CachUtile.GetValue("UUID"), MachineInfoUtile.GetClientVersion(), AppManagementInfo.GetAppSignPath);
                var sign = signcal.Calculate(data);
                var url = GetRequestUrl(sign);
                var secret = HttpRequestSecret(url, data);
                logger.Debug("Secret response received, length:" + (secret?.Length ?? 0));
                return secret;
            }
            catch (Exception ex)
            {
                logger.Error("Request secret error:"+ex.Message);
                if (ex.Message.StartsWith("JDE"))
                    throw ex;
                throw new PrintException("JDE0006002", ex.Message, ex);
            }
        }

        private static string GetRequestUrl(IDictionary<string,string> dict)
        {
            // Every parameter is appended with a leading '&', so the configured SecretRetrieveUrl
            // is expected to already hold a query string. A '+' in sign or cipher is escaped to
            // %2B because a raw '+' in a query decodes as a space; "ab+c" becomes "ab%2Bc".
            var url = string.Format(ConfigurationManager.AppSettings["SecretRetrieveUrl"] + "&uuid=" + dict["uuid"] + "&version=" + dict["version"] + "&timestamp="+ dict["timestamp"] + "&sign="+ dict["sign"].Replace("+","%2B") + "&cipher="+ dict["cipher"].Replace("+", "%2B"));
            logger.Debug("Request Sign URL==>" + url);
            return url;
        }

        private static string HttpRequestSecret(string url,string body)
        {
            HttpWebResponse res = null;
            try
            {
                var HttpReq = (HttpWebRequest)WebRequest.Create(url);
                // The body is sent without waiting for a 100 Continue reply, and the connection
                // closes after this single request.
                HttpReq.ServicePoint.Expect100Continue = false;
                HttpReq.Method = "POST";
                HttpReq.KeepAlive = false;
                HttpReq.ContentType = "application/json";

                using (var stream = HttpReq.GetRequestStream())
                {
                    var bodys = Encoding.UTF8.GetBytes(body);
                    stream.Write(bodys, 0, bodys.Length);
                    stream.Close();
                }

                res = (HttpWebResponse)HttpReq.GetResponse();
                using (var sr = new StreamReader(res.GetResponseStream()))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                // A response here means the server returned an error status. Its body is logged
                // and attached, and the status picks the code: 401 gives JDE0004000, 404 gives
                // JDE0005000, and any other gives JDE0006000. A PrintException thrown in this
                // block bypasses the general catch below.
                res = ex.Response as HttpWebResponse;
                if (res == null)
                {
                    logger.Error("Request data secret error:" + ex.Message);
                    throw new PrintException("JDE0006001", ex.Message, ex);
                }
                string msg = "";
                using (var sr = new StreamReader(res.GetResponseStream()))
                {
                    msg = sr.ReadToEnd();
                }
                logger.Error(String.Format("Secret service internal error:{0}:{1}:{2}", (int)res.StatusCode, ex.Message, msg));
                switch((int)res.StatusCode)
                {
                    case 401:
                        throw new PrintException("JDE0004000", msg, ex);
                    case 404:
                        throw new PrintException("JDE0005000", msg, ex);
                    default:
                        throw new PrintException("JDE0006000", msg, ex);
                }
            }
            catch(Exception ex)
            {
                logger.Error("Request data secret error:"+ex.Message);
                throw new PrintException("JDE0006001", ex.Message, ex);
            }
        }
    }
}

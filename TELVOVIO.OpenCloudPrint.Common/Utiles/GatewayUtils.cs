using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;

namespace TELVOVIO.OpenCloudPrint.Common.Utiles
{
    /// <summary>
    /// Calls to the print-log gateway (PrintLogGatewayBaseUrl).
    /// </summary>
    public class GatewayUtils
    {
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), "");
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly System.Net.Http.HttpClient client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// Posts one print-log record (JSON) to {baseUrl}/printlog, naming the service and the
        /// retry count (0 on the first try) in the query. Returns the gateway's answer text, or an
        /// empty string when the gateway cannot be reached or answers with an error status, so the
        /// caller retries or stores the record.
        /// </summary>
        public static async Task<string> SendPrintLogAsync(string baseUrl, string serviceDomain, string printLog, int retryTimes)
        {
            try
            {
                var url = baseUrl.TrimEnd('/') + "/printlog?serviceDomain=" + Uri.EscapeDataString(serviceDomain ?? "") + "&retryTimes=" + retryTimes;
                using (var content = new System.Net.Http.StringContent(printLog ?? "", Encoding.UTF8, "application/json"))
                using (var response = await client.PostAsync(url, content).ConfigureAwait(false))
                {
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        logger.Error("Print log gateway answered " + (int)response.StatusCode + ": " + body);
                        return string.Empty;
                    }
                    return body;
                }
            }
            catch (Exception ex)
            {
                logger.Error("Print log gateway error: " + ex.Message);
                return string.Empty;
            }
        }
    }
}

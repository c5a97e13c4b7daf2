using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.Model;

namespace TELVOVIO.OpenCloudPrint.Common.Utiles
{
    /// <summary>
    /// The client's HTTP calls: text and template bodies by GET, file download and upload. A failed
    /// request throws WebException, which the callers catch.
    /// </summary>
    public class HttpClient
    {
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), "");
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The body of a GET on the url, as UTF-8 text.
        /// </summary>
        public static string GetInfoForUrl(string url)
        {
            return Get(url).ReponseBody;
        }

        /// <summary>
        /// The body of a GET on the url, as UTF-8 text.
        /// </summary>
        public static string GetHttpResponseContent(string url)
        {
            return Get(url).ReponseBody;
        }

        /// <summary>
        /// Body and headers of a GET on newUrl; when that request fails, of a GET on oldUrl.
        /// </summary>
        public static HttpResponseEntiy GetHttpResponse(string newUrl, string oldUrl)
        {
            try
            {
                return Get(newUrl);
            }
            catch (WebException ex) when (!string.IsNullOrEmpty(oldUrl))
            {
                logger.Error($"Request [{newUrl}] error:{ex.Message}, request [{oldUrl}]");
                return Get(oldUrl);
            }
        }

        /// <summary>
        /// The body of a GET on the url; a failed request is repeated until retry reaches
        /// maxRetry, then its exception is thrown.
        /// </summary>
        public static string GetTemplateForUrlRetry(string url, int retry, int maxRetry)
        {
            try
            {
                return GetHttpResponseContent(url);
            }
            catch (WebException ex) when (retry < maxRetry)
            {
                logger.Error($"Request [{url}] error:{ex.Message}, retry {retry + 1}");
                return GetTemplateForUrlRetry(url, retry + 1, maxRetry);
            }
        }

        public static void DownloadFile(string url, string path)
        {
            using (var client = new WebClient())
            {
                client.DownloadFile(url, path);
            }
        }

        /// <summary>
        /// True for an absolute http or https address.
        /// </summary>
        public static bool IsUrl(string str)
        {
            return Uri.TryCreate(str, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Puts the file into the cloud store under objectName. The store is the one whose address
        /// prefixes the files the client hands out (PdfServer).
        /// </summary>
        public static void UploadCloudOss(string filePath, string objectName)
        {
            using (var client = new WebClient())
            {
                client.UploadData(ConfigurationManager.AppSettings["PdfServer"] + objectName, "PUT", File.ReadAllBytes(filePath));
            }
        }

        private static HttpResponseEntiy Get(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.KeepAlive = false;
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return new HttpResponseEntiy { ReponseBody = reader.ReadToEnd(), ReponseHeaders = response.Headers };
            }
        }
    }
}

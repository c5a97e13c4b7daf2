/*
 * Reads App.config settings into public static strings once, when the class is first used, so
 * changes to the file afterwards are not seen here. Each field is null when its key is missing.
 */
namespace TELVOVIO.OpenCloudPrint.Common.Utiles
{
    public class ConfigurationUtil
    {

        public static string GetTemplateContentCodeURL = System.Configuration.ConfigurationManager.AppSettings["GetTemplateContentCodeURL"];
        public static string EnableSmartlog = System.Configuration.ConfigurationManager.AppSettings["EnableSmartlog"];
        /// <summary>
        /// The field name differs from its key: the value comes from PrintLogGatewayBaseUrl.
        /// </summary>
        public static string PrintLogUrl = System.Configuration.ConfigurationManager.AppSettings["PrintLogGatewayBaseUrl"];

        public static string ServiceDomain = System.Configuration.ConfigurationManager.AppSettings["ServiceDomain"];

        public static string printDocumentsLimit = System.Configuration.ConfigurationManager.AppSettings["printDocumentsLimit"];
        public static string heartbeatInterval = System.Configuration.ConfigurationManager.AppSettings["heartbeatInterval"];

        public static string IsReplaceDomainName = System.Configuration.ConfigurationManager.AppSettings["IsReplaceDomainName"];

        public static string TEMPLATE_DOMAIN_BASE = System.Configuration.ConfigurationManager.AppSettings["TEMPLATE_DOMAIN_BASE"]?.ToString();

        /// <summary>
        /// Falls back to "600" when the key is missing or empty. The value stays text, so "600" is
        /// a string, not a number.
        /// </summary>
        public static string TemplateCacheTimestamp =  string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["TemplateCacheTimestamp"]?.ToString()) ? "600" : System.Configuration.ConfigurationManager.AppSettings["TemplateCacheTimestamp"];
    }
}

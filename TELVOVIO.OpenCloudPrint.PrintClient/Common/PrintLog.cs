/*
 * Holds one print record for JSON serialization with Newtonsoft.Json. The client-machine identity
 * fields fill themselves at construction, and callers set the session, timing, telegram and status
 * fields. Explicit JsonProperty names and Order values 1 to 26 fix the key names and their
 * sequence in the output. Three extra fields are written only when they are non-null. A static
 * log4net logger is built once for the class.
 */
using TELVOVIO.OpenCloudPrint.Common;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Reflection;


namespace TELVOVIO.OpenCloudPrint.PrintClient.Common
{
    public class PrintLog
    {
        /// <summary>
        /// Property initializers run on every construction, so each new instance queries
        /// MachineInfoUtile and Environment again rather than sharing one lookup.
        /// </summary>
        [JsonProperty("osVersion", Order = 1)]
        public string OSVersion { get; set; } = MachineInfoUtile.GetOsVersion();

        [JsonProperty("userName", Order = 2)]
        public string UserName { get; set; } = System.Environment.UserName;

        [JsonProperty("pcName", Order = 3)]
        public string MachineName { get; set; } = System.Environment.MachineName;

        [JsonProperty("pcIP", Order = 4)]
        public string IpAddress { get; set; } = MachineInfoUtile.GetIpAddress();

        [JsonProperty("pcMac", Order = 5)]
        public string MacAddress { get; set; } = MachineInfoUtile.GetMacAddress();

        [JsonProperty("hardwareId", Order = 6)]
        public string HardwareId { get; set; } = MachineInfoUtile.GetCpuId();

        [JsonProperty("clientType", Order = 7)]
        public string ClientType { get; set; } = "openprint-v3";
        
        [JsonProperty("clientVersion", Order = 8)]
        public string ClientVersion { get; set; } = AppManagementInfo.GetAppVersion;

        [JsonProperty("sessionID", Order = 9)]
        public string SessionID { get; set; }

        /// <summary>
        /// Kept as long values; the type does not fix their unit, which is up to whoever sets them.
        /// </summary>
        [JsonProperty("receiveTelegramTimeStamp", Order = 10)]
        public long ReceiveTime { get; set; }

        [JsonProperty("printTimeStamp", Order = 11)]
        public long PrintTime { get; set; }

        [JsonProperty("telegramVersion", Order = 12)]
        public string TelegramVersion { get; set; }

        [JsonProperty("totalPrintCount", Order = 13)]
        public long TotalPrintCount { get; set; }

        [JsonProperty("key", Order = 14)]
        public string Key { get; set; }

        [JsonProperty("printerName", Order = 15)]
        public string PrinterName { get; set; }

        [JsonProperty("telegramContent", Order = 16)]
        public string TelegramContent { get; set; }

        [JsonProperty("telegramType", Order = 17)]
        public string TelegramType { get; set; }

        [JsonProperty("durationProcessData", Order = 18)]
        public long DurationProcessData { get; set; }

        [JsonProperty("durationRender", Order = 19)]
        public long DurationRender { get; set; }

        [JsonProperty("duration", Order = 20)]
        public long Duration { get; set; }

        [JsonProperty("printStatus", Order =21)]
        public string PrintStatus { get; set; }

        /// <summary>
        /// Typed as JObject so the message serializes as a nested JSON object, unlike
        /// TelegramContent, which serializes as a string.
        /// </summary>
        [JsonProperty("printMessage", Order = 22)]
        public JObject PrintMessage { get; set; }

        [JsonProperty("sys", Order =23)]
        public string Sys { get; set; }

        [JsonProperty("uuid", Order = 24)]
        public string UUID { get; set; }

        [JsonProperty("templatePlatform", Order = 25)]
        public string TemplatePlatform { get; set; }

        [JsonProperty("errorMessage", Order = 26)]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// There is no explicit name, so the key is the property name as written, "printLocation".
        /// With NullValueHandling.Ignore the key is left out entirely when the value is null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string printLocation { get; set; }

        [JsonProperty(NullValueHandling =NullValueHandling.Ignore)]
        public string operater { get; set; }

        [JsonProperty(NullValueHandling =NullValueHandling.Ignore)]
        public string extend { get; set; }

        /// <summary>
        /// The logger is static and shared by all instances.
        /// </summary>
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        /// <summary>
        /// MethodBase.GetCurrentMethod() inside a static initializer returns the type initializer,
        /// so DeclaringType is PrintLog and the logger is named after this class. The factory field
        /// must be initialized first, and static initializers run in textual order, which ensures
        /// it.
        /// </summary>
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void Send(string printLog)
        {
        }

    }
}

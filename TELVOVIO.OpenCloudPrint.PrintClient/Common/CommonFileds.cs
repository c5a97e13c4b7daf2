/*
 * Central static values for the print client: JSON key names read from print requests, four status
 * labels, a page step, a cache key prefix, command names, a data-source string and a configured
 * template base. It also holds a mutable flag and a second group of key names that are not
 * readonly.
 */
using System;
using System.IO;
using System.Configuration;

using TELVOVIO.OpenCloudPrint.Common;


namespace TELVOVIO.OpenCloudPrint.PrintClient.Common
{
    class CommonFileds
    {
        /// <summary>
        /// Mutable and process-wide, so any code can change it and every reader sees the change.
        /// </summary>
        public static Int16 print_flag = 0;

        public static readonly string PRINTERS = "printers";
        public static readonly string PRINT_TYPE = "printType";
        public static readonly string PRINT_DATA = "printData";

        public static readonly string IS_USE_CATCH = "isUseCatch";
        public static readonly string ORDERS = "orderNos";
        public static readonly string CALL_URL = "callDataUrl";
        public static readonly string CALL_BACK_URL = "callBackUrl";
        public static readonly string ORIGNAL_DATA = "originalData";
        public static readonly string ORDER_TEMPLATE = "orderTemplate";
        public static readonly string COOKIES = "cookies";

        public static readonly string PRINT_NAME = "printName";
        /// <summary>
        /// Four status labels, indexed 0 to 3 in this order.
        /// </summary>
        public static readonly string[] PRINT_STATUS = { "初始", "进行中", "完成", "失败" };
        public static readonly int PAGE_STEP = 10;
        public static readonly string PRECACHKEY = "NEXT_";
        public static readonly string[] NOPRINT_ORDERS = { "GET_Printers", "GET_Version", "SET_DefaultPrinter", "GET_CPUSerialNum" };
        /// <summary>
        /// Built once when the class is first used, by joining the resources directory with a file
        /// named data, giving "Data Source = &lt;dir&gt;\data;Version=3".
        /// </summary>
        public static readonly string DB_PATH = @"Data Source = " + Path.Combine(AppManagementInfo.GetResourcesDir, "data") + ";Version=3";

        /// <summary>
        /// Read from the app settings at type initialization; it is null when the key is absent.
        /// </summary>
        public static readonly string TEMPLATE_DOMAIN_BASE = ConfigurationManager.AppSettings["TEMPLATE_DOMAIN_BASE"];

        /// <summary>
        /// These are not readonly, so an assignment elsewhere changes them for every reader;
        /// IsUseCatch holds the same text as IS_USE_CATCH.
        /// </summary>
        public static string Version = "version";
        public static string Log = "log";
        public static string Port = "port";
        public static string Job = "job";
        public static string IsUseCatch = "isUseCatch";
        public static string ConType = "conType";
        public static string Language = "lang";

    }
}

/*
 * Parses a JSON message from the JavaScript side and sends it by its type code to the matching
 * print or preview service. Before routing, any printer name in the message is checked against the
 * cached list of local printers. An unknown printer shows a dialog and stops the job, while a
 * known one is stored in the cache. A message with no type gets "-1", which matches no case and
 * does nothing. Dispatch logs exceptions from the handlers instead of rethrowing them. Errors from
 * parsing in DispatchMessage are not caught here.
 */
using TELVOVIO.OpenCloudPrint.Common.Model;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Dialog;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.impl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Windows.Forms;
using System.Reflection;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print
{
    /// <summary>
    /// 解析js端消息
    /// </summary>
    class PrintDispatcher
    {  //日志处理
        private static readonly ILogFactory log4NetFactory =
            new Log4NetFactory(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        private static readonly ILog logger = log4NetFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        public void DispatchMessage(Object message)
        {
            // The cast throws InvalidCastException if the message is a JSON array rather than an
            // object.
            JObject oj = (JObject)JsonConvert.DeserializeObject(message.ToString());
            string type = "-1";
            if (oj.ContainsKey(CommonFileds.PRINT_TYPE))
            {
                type = oj[CommonFileds.PRINT_TYPE].ToString();
            }
            Dispatch(type, oj);
        }
        private readonly object Locker = new object();

        public void Dispatch(string type, JObject oj)
        {
            // A missing or empty printer name skips the check and leaves the cached printer name
            // unchanged.
            string printName = oj.ContainsKey(CommonFileds.PRINT_NAME) ? oj[CommonFileds.PRINT_NAME].ToString() : "";
            if (!string.IsNullOrEmpty(printName))
            {
                string printers = CachUtile.GetDic(CommonFileds.PRINTERS);
                // The cached list is the printer names joined with commas; only a whole name passes.
                if (Array.IndexOf(printers.Split(','), printName) == -1)
                {
                    // Returns before the try block, so no handler runs for an unknown printer.
                    MessageBox.Show("打印机【" + printName + "】在本地不存", "提示");
                    return;
                }
                else
                {
                    // Stores the validated name under PRINT_NAME in the cache.
                    CachUtile.Add(CommonFileds.PRINT_NAME, printName);
                }
            }

            // Only the handler calls are inside this try. The printer check above is not covered.
            try
            {
                // The codes map to handlers: "1001" RF print, "0" pull without merge, "1" pull
                // with merge, "2" batch push, "3" single push, "4" single push plus, "5" preview.
                switch (type)
                {
                    case "1001":
                        RfPrinter(oj);//rf打印
                        break;
                    /***批量拉取打印不合并***/
                    case "0":
                        BatchPullNoMerge(oj);
                        break;
                    case "1":
                        BatchPullMerge(oj);
                        break;
                    case "2":
                        BatchPush(oj);
                        break;
                    case "3":
                        SinglePush(oj);
                        break;

                    case "4":
                        SinglePushPlus(oj);
                        break;
                    case "5":
                        Preview(oj);
                        break;
                    // Types "6" and "7" are accepted but do nothing.
                    case "6":
                        //图片打印
                        break;
                    case "7":
                        //获取打印机列表
                        break;
                }
            }
            catch (Exception e)
            {
                logger.Error("分发打印异常\n" + e.ToString());
            }

        }

        public void RfPrinter(JObject oj)
        {
            JArray dataArray = (JArray)oj[CommonFileds.PRINT_DATA];
            // Only the first data element is printed. An empty array throws
            // ArgumentOutOfRangeException, which Dispatch logs.
            JObject dataItem = (JObject)dataArray[0];
            RfPrint.doPrintRF(dataItem);
        }

        /**
        * 批量拉取数据打印，不合并
        * */
        public void BatchPullNoMerge(JObject oj)
        {
            //拉取数据的时候需要判断cookies是否存在
            if (string.IsNullOrEmpty(oj[CommonFileds.COOKIES].ToString()))
            {
                // Returns without printing. A missing cookies key throws NullReferenceException on
                // the line above instead, which Dispatch logs.
                logger.Info("拉取数据模式，cookies不能为空");
                return;
            }

            // 是否开启缓存数据
            string isUserCatch = oj[CommonFileds.IS_USE_CATCH]?.ToString();
            // Pull mode 0 takes no template type, so an empty string is passed.
            PrintHandler l_PrintHandler = new PrintHandler(oj.ToString(), 0, "");
            if ("1" == isUserCatch)
            {
                // When the cache flag is "1", OpenThreadGetData is called before StartPrint.
                l_PrintHandler.OpenThreadGetData();
            }
            l_PrintHandler.StartPrint();
        }

        /**
        * 批量拉取数据打印，合并
        * */
        public void BatchPullMerge(JObject oj)
        {
            //拉取数据的时候需要判断cookies是否存在
            if (string.IsNullOrEmpty(oj[CommonFileds.COOKIES].ToString()))
            {
                logger.Info("拉取数据模式，cookies不能为空");
                return;
            }

            //是否开启缓存数据
            string isUserCatch = oj[CommonFileds.IS_USE_CATCH]?.ToString();
            string tempType = "1";
            // An empty or missing template type keeps the default "1".
            if (string.IsNullOrEmpty(oj["tempType"]?.ToString()))
            {
                // The message is logged, and tempType keeps "1".
                logger.Info("拉取数据模式，模版类型为空，默认为运单拉取（1）");
            }
            else
            {
                tempType = oj["tempType"].ToString();
            }
            // Pull mode 1 passes the resolved template type, for example "1" when the message has
            // none.
            PrintHandler l_PrintHandler = new PrintHandler(oj.ToString(), 1, tempType);
            if ("1" == isUserCatch)
            {
                l_PrintHandler.OpenThreadGetData();
            }
            l_PrintHandler.StartPrint();
        }


        /**
        *批量模式打印
        **/
        public void BatchPush(JObject oj)
        {
            JArray dataArray = (JArray)oj[CommonFileds.PRINT_DATA];
            // key is optional and falls back to an empty string, as in the other push handlers.
            string key = oj.ContainsKey("key") ? oj["key"].ToString() : "";
            MultiPrintServiceNew msps = new MultiPrintServiceNew();
            msps.StartPrint(key, dataArray);
        }

        /**
        *单个模式打印
        **/
        public void SinglePush(JObject oj)
        {
            JArray dataArray = (JArray)oj[CommonFileds.PRINT_DATA];
            string key = oj.ContainsKey("key") ? oj["key"].ToString() : "";
            SinglePrintTableImageNew img = new SinglePrintTableImageNew();
            img.StartPrint(key, dataArray);
        }

        /**
       *单个模式打印
       **/
        public void SinglePushPlus(JObject oj)
        {
            JArray dataArray = (JArray)oj[CommonFileds.PRINT_DATA];
            string key = oj.ContainsKey("key") ? oj["key"].ToString() : "";
            var sps = new SinglePrintServiceNew();
            sps.StartPrint(key, dataArray);
        }

        /**
        *预览模式
        **/
        public void Preview(JObject oj)
        {
            JArray dataArray = (JArray)oj[CommonFileds.PRINT_DATA];
            PrintPreView printPre = new PrintPreView();
            // Preview passes only the data array. The message's key is not used here.
            printPre.StartView(dataArray);
        }
    }
}

namespace TELVOVIO.OpenCloudPrint.PrintClient.Common
{
    /// <summary>
    /// String codes for print request types (1001 and 0–9) and for result codes (500–519 and
    /// 600–602). The fields are static but not readonly, so any code can reassign them; the
    /// POWERED_* printType values are constants, as switch labels need.
    /// </summary>
    public class PrintTypes
    {
        /// <summary>
        /// RF配货打印的类型
        /// </summary>
        public static string RF_PRINT = "1001";
        /// <summary>
        /// 批量推送不合并
        /// </summary>
        public static string BATCH_PUSH_NO_MERGER = "0";
        /// <summary>
        /// 批量推送合并
        /// </summary>

        public static string BATCH_PUSH_MERGER = "1";
        /// <summary>
        /// 主动拉取
        /// </summary>
        public static string BATCH_PULL = "2";

        /// <summary>
        /// PDF print request type.
        /// </summary>
        public static string PDF_Print = "3";
        /// <summary>
        /// 单次拉取
        /// </summary>
        public static string SINGLE_PULL_PLUS = "4";
        /// <summary>
        /// 打印预览
        /// </summary>
        public static string PREVIW = "5";

        /// <summary>
        /// 单面获取打印机
        /// </summary>
        public static string GET_PRINTERS = "6";

        /// <summary>
        /// 设置默认打印机
        /// </summary>
        public static string SET_DEF_PRINTER = "7";

        /// <summary>
        /// websocket打印
        /// </summary>
        public static string WS_PREVIW = "8";

        /// <summary>
        /// websocket批量打印
        /// </summary>
        public static string WS_PREVIW_MULTI = "9";

        /// <summary>
        /// 打印
        /// </summary>
        public const string POWERED_PRINT_DATA = "2";

        /// <summary>
        /// PDF打印
        /// </summary>
        public const string POWERED_PRINT_PDF = "3";

        /// <summary>
        /// 2.0格式打印（V3内部）
        /// </summary>
        public const string POWERED_PRINT_DataInternal = "4";

        /// <summary>
        /// 保存文件
        /// </summary>
        public const string POWERED_SAVE_DATA = "5";

        /// <summary>
        /// 预览第一页
        /// </summary>
        public const string POWERED_PREVIEW_DATA = "8";

        /// <summary>
        /// 预览多页
        /// </summary>
        public const string POWERED_PREVIEW_DATA_MULTI = "9";

        /// <summary>
        /// 执行成功
        /// </summary>
        public static string RETURN_OK = "500";
        /// <summary>
        /// 没有模版
        /// </summary>
        public static string RETURN_NO_TEMP = "501";
        /// <summary>
        /// 任务打印日志重复
        /// </summary>
        public static string RETURN_TASKID_DUPLICATE = "502";
        /// <summary>
        /// 数据格式不正确
        /// </summary>
        public static string RETURN_ERROR_WRONGDATA = "503";
        /// <summary>
        /// 模版数据错误
        /// </summary>
        public static string RETURN_TEMP_ERROR = "504";
        /// <summary>
        /// 合并失败
        /// </summary>
        public static string RETURN_MERG_ERROR = "505";
        /// <summary>
        /// 执行错误
        /// </summary>
        public static string RETURN_EXE_ERROR = "506";

        /// <summary>
        /// 消息队列为空
        /// </summary>
        public static string RETURN_ERROR_NULLREQUEST = "507";
        /// <summary>
        /// 无报文
        /// </summary>
        public static string RETURN_ERROR_NOREQUESTMESSAGE = "508";
        /// <summary>
        /// 未知的ordertype
        /// </summary>
        public static string RETURN_ERROR_NOORDERTYPE = "509";

        /// <summary>
        /// 打印数据解析错误
        /// </summary>
        public static string RETURN_ERROR_WRONGPRINTDATA = "510";

        /// <summary>
        /// 解密失败
        /// </summary>
        public static string RETURN_ERROR_DATADECRYPT = "511";
        /// <summary>
        /// 预览打印的情况
        /// </summary>
        public static string RETURN_OK_RENDER = "512";

        /// <summary>
        /// 打印机打印成功
        /// </summary>
        public static string PRINTER_PROCESS_OK = "513";

        /// <summary>
        /// 打印机打印失败
        /// </summary>
        public static string PRINTER_PROCESS_ERROR = "514";

        /// <summary>
        /// 错误的模板url
        /// </summary>
        public static string RETURN_TO_WRONGTEMPLATEURL = "515";
        /// <summary>
        /// 系统运行时异常
        /// </summary>
        public static string RETURN_ERROR_OSERROR = "519";

        /// <summary>
        /// 静态数据解密失败
        /// </summary>
        public static string RETURN_ERROR_STATICDECRYPT = "600";
        /// <summary>
        /// 动态数据解密失败
        /// </summary>
        public static string RETURN_ERROR_DYNAMICDECRYPT = "602";

        /// <summary>
        /// 没有最新的打印数据
        /// </summary>
        public static string RETURN_ERROR_NONEWPRINTDATA = "601";

        /// <summary>
        /// Maps a result code string to its display message. Matching is exact and case-sensitive.
        /// A null, empty or unlisted code returns the default message rather than throwing.
        /// </summary>
        public static string ResponseMessageByCode(string code)
        {
            string returnMessage = string.Empty;
            switch (code)
            {
                case "500":
                    returnMessage = "执行全部成功";
                    break;
                case "501":
                    returnMessage = "获取模版错误";
                    break;
                case "502":
                    returnMessage = "任务重复打印";
                    break;
                case "503":
                    returnMessage = "数据格式不正确";
                    break;
                case "504":
                    returnMessage = "模版格式不正确";
                    break;
                case "505":
                    returnMessage = "打印渲染失败";
                    break;
                case "506":
                    returnMessage = "执行打印错误";
                    break;
                case "507":
                    returnMessage = "消息队列处理异常";
                    break;
                case "508":
                    returnMessage = "无请求报文";
                    break;
                case "509":
                    returnMessage = "ordertype";
                    break;
                case "510":
                    returnMessage = "解析数据错误";
                    break;
                case "511":
                    returnMessage = "数据解密失败";
                    break;
                case "512":
                    returnMessage = "渲染正常";
                    break;
                case "513":
                    returnMessage = "打印机打印成功";
                    break;
                case "514":
                    returnMessage = "打印机打印错误";
                    break;
                case "515":
                    returnMessage = "错误的模板URL";
                    break;
                case "519":
                    returnMessage = "系统运行时异常";
                    break;
                // 600, 601 and 602 are matched by value, so the order of the cases does not
                // matter.
                case "600":
                    returnMessage = "数据解密失败";
                    break;
                case "601":
                    returnMessage = "无新模板数据,请重新获取数据";
                    break;
                case "602":
                    returnMessage = "Token解密失败";
                    break;
                default:
                    returnMessage = "未知异常";
                    break;
            }
            return returnMessage;
        }
    }
}

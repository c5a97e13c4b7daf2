/*
 * Maps numeric V3-internal response codes to message text. Several messages are composite-format
 * templates with a {0} slot for the caller to fill. The codes are public static int fields that
 * any code can reassign, but the switch matches literal values, so the messages follow the
 * numbers, not the fields.
 */
namespace TELVOVIO.OpenCloudPrint.PrintClient.Common
{
    public class ReponseCodeV3Internal
    {
        public static int PrintAllSuccessful = 200;

        public static int PrintPartlySuccessful = 201;

        public static int ProcessTelegramError = 400;

        public static int WrongTelegram = 401;

        public static int UnknownError = 500;

        public static int UnusableService = 501;

        public static int UnreachableService = 502;

        public static string ResponseMessageByCode(int code)
        {
            string returnMessage = "";
            switch (code)
            {
                case 200:
                    returnMessage = "面单全部获取成功.";
                    break;
                case 201:
                    // Filled with string.Format; for example, a count of 3 gives "部分失败，失败3条."
                    returnMessage = "部分失败，失败{0}条.";
                    break;
                case 400:
                    returnMessage = "组装报文出错.";
                    break;
                case 401:
                    returnMessage = "{0}入参不能为空.";
                    break;
                case 501:
                    returnMessage = "云打印调用下游{0}接口时下游服务不可用.";
                    break;
                case 502:
                    returnMessage = "云打印调用下游{0}接口时下游接口报错.";
                    break;
                case 503:
                    returnMessage = "云打印调用下游接口时未获取到出参{0}.";
                    break;
                // Any unlisted number lands here, including 500 from UnknownError.
                default:
                    returnMessage = "未知系统异常.";
                    break;
            }
            return returnMessage;
        }
    }
}

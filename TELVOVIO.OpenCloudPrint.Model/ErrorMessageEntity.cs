/*
 * Collects the program error code, the two return codes and the message of a failed print, and
 * joins two of them into the text that is returned to the user.
 */
namespace TELVOVIO.OpenCloudPrint.Model
{
    public class ErrorMessageEntity
    {
        /// <summary>
        /// 错误码
        /// </summary>
        public string ProgramErrorCode { get; set; }

        /// <summary>
        /// 打印错误码
        /// </summary>
        public string ReturnErrorCode { get; set; }

        /// <summary>
        /// 打印错误码V3
        /// </summary>
        public string ReturnErrorCodeV3 { get; set; }

        /// <summary>
        /// 打印错误信息
        /// </summary>
        public string PrintErrorMessage { get; set; }

        /// <summary>
        /// 返回用户打印失败信息
        /// </summary>
        public string RspToUserMsg
        {
            get
            {
                // Null parts become empty, so code "E1" with message "no paper" gives "[E1] no
                // paper"; the return codes never appear in this text.
                return "[" + ProgramErrorCode + "] " + PrintErrorMessage;
            }
        }

        /// <summary>
        /// The message is the second argument, ahead of the two return codes, which differs from
        /// the order of the properties above.
        /// </summary>
        public ErrorMessageEntity(string errorCode, string errorMsg, string returnCode, string v3Code)
        {
            ProgramErrorCode = errorCode;
            PrintErrorMessage = errorMsg;
            ReturnErrorCode = returnCode;
            ReturnErrorCodeV3 = v3Code;
        }

        public ErrorMessageEntity()
        {

        }
    }
}

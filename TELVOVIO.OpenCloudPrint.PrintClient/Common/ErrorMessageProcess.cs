using System.Collections.Generic;
using TELVOVIO.OpenCloudPrint.Model;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Common
{
    /// <summary>
    /// Turns the message of a print failure into the error it names. The print path throws its
    /// errors as "JDEnnnnnnn" or "JDEnnnnnnn:detail"; each code has a message for the user, a print
    /// return code (PrintTypes) and, for v3 telegrams, the failure code "1002".
    /// </summary>
    public class ErrorMessageProcess
    {
        private static readonly string FailureCodeV3 = "1002";

        /// <summary>
        /// Code to { message, print return code }. {0} in a message is the detail after the colon;
        /// without a detail a message ends before its colon.
        /// </summary>
        private static readonly Dictionary<string, string[]> Errors = new Dictionary<string, string[]>
        {
            ["JDE0000001"] = new[] { "打印任务出队失败", PrintTypes.RETURN_ERROR_NULLREQUEST },
            ["JDE0000002"] = new[] { "{0}入参不能为空", PrintTypes.RETURN_ERROR_WRONGDATA },
            ["JDE0000003"] = new[] { "请求报文为空", PrintTypes.RETURN_ERROR_NOREQUESTMESSAGE },
            ["JDE0000004"] = new[] { "请求不受支持或文档数量超出上限", PrintTypes.RETURN_ERROR_WRONGDATA },
            ["JDE0000100"] = new[] { "模板参数{0}不能为空", PrintTypes.RETURN_NO_TEMP },
            ["JDE0000200"] = new[] { "模板地址格式错误:{0}", PrintTypes.RETURN_TO_WRONGTEMPLATEURL },
            ["JDE0000300"] = new[] { "读取模板缓存失败", PrintTypes.RETURN_NO_TEMP },
            ["JDE0000400"] = new[] { "读取本地模板失败", PrintTypes.RETURN_NO_TEMP },
            ["JDE0000600"] = new[] { "模板内容为空", PrintTypes.RETURN_NO_TEMP },
            ["JDE0000700"] = new[] { "模板解析失败", PrintTypes.RETURN_TEMP_ERROR },
            ["JDE0000800"] = new[] { "按模板编码获取模板失败", PrintTypes.RETURN_NO_TEMP },
            ["JDE0000x00"] = new[] { "获取模板失败:{0}", PrintTypes.RETURN_NO_TEMP },
            ["JDE0001000"] = new[] { "{0}", PrintTypes.RETURN_ERROR_WRONGPRINTDATA },
            ["JDE0002000"] = new[] { "打印数据格式不正确", PrintTypes.RETURN_ERROR_WRONGDATA },
            ["JDE0003000"] = new[] { "静态数据解密失败", PrintTypes.RETURN_ERROR_STATICDECRYPT },
            ["JDE0004000"] = new[] { "密钥服务拒绝了请求", PrintTypes.RETURN_ERROR_DYNAMICDECRYPT },
            ["JDE0005000"] = new[] { "密钥不存在", PrintTypes.RETURN_ERROR_DYNAMICDECRYPT },
            ["JDE0006000"] = new[] { "密钥服务异常", PrintTypes.RETURN_ERROR_DYNAMICDECRYPT },
            ["JDE0006001"] = new[] { "无法连接密钥服务:{0}", PrintTypes.RETURN_ERROR_DYNAMICDECRYPT },
            ["JDE0006002"] = new[] { "获取密钥失败:{0}", PrintTypes.RETURN_ERROR_DYNAMICDECRYPT },
            ["JDE0006003"] = new[] { "动态数据解密失败", PrintTypes.RETURN_ERROR_DYNAMICDECRYPT },
            ["JDE0006004"] = new[] { "未获取到密钥", PrintTypes.RETURN_ERROR_DYNAMICDECRYPT },
            ["JDE000x000"] = new[] { "数据解密失败", PrintTypes.RETURN_ERROR_STATICDECRYPT },
            ["JDE0007000"] = new[] { "打印数据缺少newPrintData", PrintTypes.RETURN_ERROR_WRONGPRINTDATA },
            ["JDE0008000"] = new[] { "打印数据转换失败", PrintTypes.RETURN_MERG_ERROR },
            ["JDE0009000"] = new[] { "模板与打印数据合并失败", PrintTypes.RETURN_MERG_ERROR },
            ["JDE0010000"] = new[] { "任务重复打印", PrintTypes.RETURN_TASKID_DUPLICATE },
            ["JDE0020000"] = new[] { "执行打印错误", PrintTypes.RETURN_EXE_ERROR },
            ["JDE0100000"] = new[] { "不支持的文件来源", PrintTypes.RETURN_ERROR_WRONGDATA },
            ["JDE0100001"] = new[] { "不支持的文件类型", PrintTypes.RETURN_ERROR_WRONGDATA },
            ["JDE0100002"] = new[] { "{0}", PrintTypes.RETURN_EXE_ERROR },
            ["JDE2000000"] = new[] { "打印渲染失败", PrintTypes.RETURN_MERG_ERROR },
            ["JDEx000000"] = new[] { "未知异常", PrintTypes.RETURN_ERROR_OSERROR },
        };

        /// <summary>
        /// Never null. A message without a known code becomes the unknown error "JDEx000000" with
        /// the message itself as its text.
        /// </summary>
        public static ErrorMessageEntity ErrorForPrintStatus(string message)
        {
            message = message ?? string.Empty;
            int colon = message.IndexOf(':');
            string code = colon < 0 ? message : message.Substring(0, colon);
            string detail = colon < 0 ? string.Empty : message.Substring(colon + 1);
            if (Errors.TryGetValue(code, out string[] error))
            {
                return new ErrorMessageEntity(code, string.Format(error[0], detail).TrimEnd(':'), error[1], FailureCodeV3);
            }
            return new ErrorMessageEntity("JDEx000000", message, PrintTypes.RETURN_ERROR_OSERROR, FailureCodeV3);
        }
    }
}

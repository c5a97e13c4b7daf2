using System.Net;

namespace TELVOVIO.OpenCloudPrint.Model
{
    /// <summary>
    /// http响应实体模型
    /// </summary>
    public class HttpResponseEntiy
    {
        /// <summary>
        /// 返回报文体
        /// </summary>
        public string ReponseBody { get; set; }

        /// <summary>
        /// 返回报文头
        /// </summary>
        public WebHeaderCollection ReponseHeaders { get; set; }
    }
}

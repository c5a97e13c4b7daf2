using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TELVOVIO.OpenCloudPrint.Model
{
    /// <summary>
    /// Public fields, not properties; Newtonsoft.Json serializes public fields the same way.
    /// </summary>
    public class OutputResultEntity
    {
        /// <summary>
        /// 打印机名称
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string printer;

        /// <summary>
        /// 输出类型 0打印 2返回指定文件类型数据
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int outputType;

        /// <summary>
        /// 文件数据 fileType= 2 3 base64字符串
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string fileData;

        /// <summary>
        /// 文件输出路径 fileType= 16
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string filePath;

        /// <summary>
        /// 输出类型
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string fileType;

        /// <summary>
        /// 错误码
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int code;

        /// <summary>
        /// 任务消息
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string message;

        /// <summary>
        /// 额外数据
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public JArray info;
    }
}

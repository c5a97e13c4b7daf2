using Newtonsoft.Json;

namespace TELVOVIO.OpenCloudPrint.Model
{
    /// <summary>
    /// 渲染统一返回st
    /// </summary>
    public class FileRenderResultEntity
    {
        /// <summary>
        /// Parameterless constructor used when the result is deserialized.
        /// </summary>
        public FileRenderResultEntity()
        {

        }

        /// <summary>
        /// 打印文件路径
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string filePath { get; set; }

        /// <summary>
        /// 反馈消息
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string message { get; set; }

        /// <summary>
        /// 返回码   0 失败 1 成功 3模板被占用 4请求任务被占用
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int code { get; set; }

        /// <summary>
        /// base64字符串 fileData为图片格式返回字符串为fileData  否则返回filePath 模式
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string fileData { get; set; }

        /// <summary>
        /// 返回文件格式  "PNG,PDF,CanvasBase64(base64字符串),JpegBase64"
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string fileType { get; set; }
    }
}

using Newtonsoft.Json;

namespace TELVOVIO.OpenCloudPrint.Model
{
    /// <summary>
    /// 输出配置非对象
    /// </summary>
    public class OutputConfigDTO
    {
        //输出类型：0-打印机打印、2-返回指定文件类型数据
        [JsonProperty("outputType")]
        public string outputType { get; set; }
        //打印机名
        [JsonProperty("printerName")]
        public string printerName { get; set; }
        //文件类型：2-CanvasBase64字符串，3-JpegBase64字符串、16-PDF文件路径
        [JsonProperty("fileType")]
        public string fileType { get; set; }
        //文件路径，为空返回值为base64字符串，否则为文件路径
        [JsonProperty("filePath")]
        public string filePath { get; set; }

        /// <summary>
        /// 打印比例 （可选）不传使用模板中定义的打印比例打印
        /// 如果传入生效
        /// </summary>
        [JsonProperty("fileRatio")]
        public string fileRatio { get; set; }
    }
}

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TELVOVIO.OpenCloudPrint.Model
{
    /// <summary>
    /// 开放云打印任务中的打印文件数据对象
    /// </summary>
    public class PrintDocumentsDTO
    {
        //COMPLETE模板id或模板编码首字母大写  客户自定义模版模版编码尾数”_f”标识
        [JsonProperty("documentId")]
        public string documentId { get; set; }
        //为模板封装快ID或者文件地址
        [JsonProperty("templateCode")]
        public string templateCode { get; set; }
        //模板版本不使用models
        [JsonProperty("templateVersion")]
        public string templateVersion { get; set; }
        //业务单据业务数据（数据必须全部放在一个数据对象）GYL为业务数据请求url
        [JsonProperty("printData")]
        public string printData { get; set; }

        /// <summary>
        /// printData的数据结构类型 0表示为自定义数据 默认使用自定义 1代表为GYL的url地址
        /// </summary>
        [JsonProperty("dataType")]
        public string dataType { get; set; }

        //用户自定义打印数据【数据格式参考客户自定义打印数据】
        [JsonProperty("customizedPrintData")]
        public string customizedPrintData { get; set; }

        /// <summary>
        /// 文件数据来源类型 0无 1URL 2docUrl
        /// </summary>
        [JsonProperty("fileType")]
        public string fileType { get; set; }

        /// <summary>
        /// 文件数据传输模式 0无 1URL
        /// </summary>
        [JsonProperty("fileSrcMode")]
        public string fileSrcMode { get; set; }

        /// <summary>
        /// 文件数据 比如文件url
        /// </summary>
        [JsonProperty("fileSrcData")]
        public string fileSrcData { get; set; }
    }
}

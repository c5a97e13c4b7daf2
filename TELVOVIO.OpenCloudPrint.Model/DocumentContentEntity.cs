using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TELVOVIO.OpenCloudPrint.Model
{
    /// <summary>
    /// 文档内容数据对象
    /// </summary>
    public class DocumentContentEntity
    {
        //文档ID
        [JsonProperty("documentId")]
        public string documentId { get; set; }

        //文档内容
        [JsonProperty("documentItems")]
        public JArray documentItems { get; set; }
    }
}

/*
 * Holds the outcome of one print request: the request id, command, status message and code as
 * strings, plus a detail kept as an untyped JObject. Members left null are omitted on
 * serialization, so a result with only a code set writes just that one key.
 */
namespace TELVOVIO.OpenCloudPrint.Model
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class PrintResultEntity
    {
        /// <summary>
        /// 请求Id
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string requestId { get; set; }

        /// <summary>
        /// 执行命令
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string cmd { get; set; }

        /// <summary>
        /// 状态描述
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string message { get; set; }

        /// <summary>
        /// 状态码
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string code { get; set; }

        /// <summary>
        /// "详细"
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public JObject detail { get; set; }
    }
}

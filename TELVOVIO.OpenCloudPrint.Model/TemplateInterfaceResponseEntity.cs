/*
 * Wraps a template lookup reply: an integer code and a message around a data object carrying the
 * tempData, cusTempData and pullDataFlag strings. Null members are dropped when serialized, but
 * code is an int and can never be null, so it is always written.
 */
using Newtonsoft.Json;

namespace TELVOVIO.OpenCloudPrint.Model
{
    /// <summary>
    /// 供业务模块调用
    /// </summary>
    public class TemplateInterfaceResponseEntity
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int code { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string message { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public TemplateInterfaceResponseDataEntity data { get; set; }
    }

    public class TemplateInterfaceResponseDataEntity
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string tempData { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string cusTempData { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string pullDataFlag { get; set; }
    }
}

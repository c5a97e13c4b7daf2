/*
 * Describes a cloud print decision telegram as JSON, with the order type, key and optional version
 * at the top and a Parameters object holding the printer name, template addresses, data lists,
 * offsets and content array. Members that are null are omitted when written, so a missing version
 * or parameters object produces no key at all. DecodeData has no explicit JSON name, so it
 * serializes under its property name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TELVOVIO.OpenCloudPrint.Model
{
    /// <summary>
    /// 云打印决策电文对象
    /// </summary>
    public class OpenCloudTelegramEntity
    {
        //单据类型编号
        [JsonProperty("orderType")]
        public string OrderType { get; set; }
        //业务类型编号
        [JsonProperty("key")]
        public string Key { get; set; }
        //电文格式版本
        [JsonProperty("version", NullValueHandling = NullValueHandling.Ignore)]
        public string Version { get; set; }

        /// <summary>
        /// 生成对象
        /// </summary>
        [JsonProperty("parameters", NullValueHandling = NullValueHandling.Ignore)]
        public Parameters Parameters { get; set; }

        /// <summary>
        /// 接收到的决策 base64Decode
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string DecodeData { get; set; }
    }

    public class Parameters
    {
        [JsonProperty("printName", NullValueHandling = NullValueHandling.Ignore)]
        public string PrintName { get; set; }
        [JsonProperty("customData", NullValueHandling = NullValueHandling.Ignore)]
        public List<object> CustomData { get; set; }
        /// <summary>
        /// Typed as object so any JSON shape is accepted; Newtonsoft keeps non-primitive values as
        /// JToken instances.
        /// </summary>
        [JsonProperty("tempUrl", NullValueHandling = NullValueHandling.Ignore)]
        public object TempUrl { get; set; }
        [JsonProperty("printData", NullValueHandling = NullValueHandling.Ignore)]
        public List<object> PrintData { get; set; }
        [JsonProperty("customTempUrl", NullValueHandling = NullValueHandling.Ignore)]
        public string CustomTempUrl { get; set; }
        /// <summary>
        /// Both offsets are held as strings, so callers must parse them before using them as
        /// numbers.
        /// </summary>
        [JsonProperty("offsetLeft", NullValueHandling = NullValueHandling.Ignore)]
        public string OffsetLeft { get; set; }
        [JsonProperty("offsetTop", NullValueHandling = NullValueHandling.Ignore)]
        public string OffsetTop { get; set; }
        [JsonProperty("contents", NullValueHandling = NullValueHandling.Ignore)]
        public JArray Contents { get; set; }
    }
}

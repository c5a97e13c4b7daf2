using Newtonsoft.Json;
using System;

namespace TELVOVIO.OpenCloudPrint.Model
{
    /// <summary>
    /// 客户端心跳实体类
    /// </summary>
    public class HeartbeatEntity
    {
        /// <summary>
        /// UUID（插件生成）
        /// </summary>
        [JsonProperty("uuid", Order = 1)]
        public string UUID { get; set; }

        /// <summary>
        /// 打印机点
        /// </summary>
        [JsonProperty("printLocation", Order = 2)]
        public string PrintLoc { get; set; }

        /// <summary>
        /// PC名称
        /// </summary>
        [JsonProperty("computerName", Order = 3)]
        public string PcName { get; set; }

        /// <summary>
        /// OS系统
        /// </summary>
        [JsonProperty("osName", Order = 4)]
        public string OsName { get; set; } = Environment.OSVersion.VersionString;

        /// <summary>
        /// CPU名称
        /// </summary>
        [JsonProperty("cpuName", Order = 5)]
        public string CpuName { get; set; }

        /// <summary>
        /// CPU ID
        /// </summary>
        [JsonProperty("cpuId", Order = 6)]
        public string CpuID { get; set; }

        /// <summary>
        /// MAC地址
        /// </summary>
        [JsonProperty("macAddress", Order = 7)]
        public string MacAddress { get; set; }

        /// <summary>
        /// IP
        /// </summary>
        [JsonProperty("ipAddress", Order = 8)]
        public string IpAddress { get; set; } = "127.0.0.1";

        /// <summary>
        /// 版本
        /// </summary>
        [JsonProperty("pluginVersion", Order = 9)]
        public string ClientVersion { get; set; }

        /// <summary>
        /// 客户端发送时间（以服务端时间为准）
        /// </summary>
        [JsonProperty("heartbeatTime", Order = 10)]
        public string heartbeatTime { get; set; }

        /// <summary>
        /// 服务端时间
        /// </summary>
        [JsonProperty("heartbeatServerTime", Order = 11)]
        public string heartbeatServerTime { get; set; }

        /// <summary>
        /// 保活关系[{"id":"ccabf9111a4c44c2a1f3a8a57da1eee3","status":"0"}]
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string relations { get; set; }

        /// <summary>
        /// 通知状态["ccabf9111a4c44c2a1f3a8a57da1eee3"]，id是通知表的id，下发后已实现的通知id放入该集合，后续心跳返回数据时无该通知
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string notificationStatus { get; set; }

        /// <summary>
        /// 通知状态["ccabf9111a4c44c2a1f3a8a57da1eee3"]，id是通知表的id，下发后已实现的通知id放入该集合，后续心跳返回数据时无该通知
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string needNotice { get; set; }
    }
}

namespace TELVOVIO.OpenCloudPrint.Model
{
    using Newtonsoft.Json;

    /// <summary>
    /// 渲染详情数据结构实体
    /// </summary>
    public class RenderDetailResultEntity
    {
        #region 属性成员

        /// <summary>
        /// 文档ID
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string documentId { get; set; }

        /// <summary>
        /// 文档渲染状态
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string status { get; set; }

        /// <summary>
        /// 返回消息
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string message { get; set; }

        /// <summary>
        /// 返回错误代码
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string code { get; set; }

        /// <summary>
        /// 渲染耗时
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string renderDuration { get; set; }

        #endregion
    }
}

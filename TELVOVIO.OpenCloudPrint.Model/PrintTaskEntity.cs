using Newtonsoft.Json;
using System.Collections.Generic;

namespace TELVOVIO.OpenCloudPrint.Model
{
    /// <summary>
    /// 开放云打印任务对象
    /// </summary>
    public class PrintTaskEntity
    {
        /// <summary>
        /// 调用系统
        /// </summary>
        [JsonProperty("callSystem")]
        public string callSystem { get; set; }

        //打印点
        [JsonProperty("printLocation")]
        public string printLocation { get; set; }
        //操作员
        [JsonProperty("operator")]
        public string operater { get; set; }
        //输出配置非对象
        [JsonProperty("outputConfig")]
        public List<OutputConfigDTO> outputConfig { get; set; }
        //打印文件数据对象
        [JsonProperty("documents")]
        public List<PrintDocumentsDTO> documents { get; set; }
    }
}

using Newtonsoft.Json;

namespace TELVOVIO.OpenCloudPrint.Model
{
    /// <summary>
    /// table 类型模板字段排序属性对象
    /// </summary>
    public class TableSortAttributeDTO
    {
        //字段名称
        [JsonProperty("fieldName")]
        public string fieldName { get; set; }
        //字段类型
        [JsonProperty("fieldType")]
        public string fieldType { get; set; }
        //排序方向
        [JsonProperty("direction")]
        public string direction { get; set; }
    }
}

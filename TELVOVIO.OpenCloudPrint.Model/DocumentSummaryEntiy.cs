using Newtonsoft.Json.Linq;

namespace TELVOVIO.OpenCloudPrint.Model
{
    /// <summary>
    /// 文档汇总数据对象
    /// </summary>
    public class DocumentSummaryEntiy
    {
        /// <summary>
        /// 请求Id
        /// </summary>
        public string requestId { get; set; }

        /// <summary>
        /// 打印文档
        /// </summary>
        public JArray printDocuments { get; set; }

        /// <summary>
        /// 打印机名称
        /// </summary>
        public string printer { get; set; }

        /// <summary>
        /// 页面宽度
        /// </summary>
        public float pageWidth { get; set; }

        /// <summary>
        /// 页面高度
        /// </summary>
        public float pageHeight { get; set; }

        /// <summary>
        /// 页面筛选
        /// </summary>
        public string pageFilter { get; set; }

        /// <summary>
        /// 是否横向打印
        /// </summary>
        public bool landscape { get; set; } = false;
    }
}

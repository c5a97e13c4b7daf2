namespace TELVOVIO.OpenCloudPrint.Common.Enum
{
    /// <summary>
    /// Where a v3 print task's output goes (OutputConfigDTO.outputType, OutputResultEntity.outputType).
    /// </summary>
    public enum OutputType
    {
        /// <summary>
        /// 打印机打印
        /// </summary>
        Printer = 0,

        /// <summary>
        /// 返回指定文件类型数据 (rendered images)
        /// </summary>
        Image = 2
    }
}

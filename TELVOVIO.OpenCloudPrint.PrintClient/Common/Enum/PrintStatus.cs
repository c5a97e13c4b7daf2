namespace TELVOVIO.OpenCloudPrint.Common.Enum
{
    /// <summary>
    /// The code of one v3 output result (OutputResultEntity.code). A printer result that sets no
    /// code keeps 0, which reads as success.
    /// </summary>
    public enum PrintStatus
    {
        Success = 0,
        PrintError = 1
    }
}

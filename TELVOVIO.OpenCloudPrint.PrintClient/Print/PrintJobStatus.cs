namespace TELVOVIO.OpenCloudPrint.PrintClient.Print
{
    /// <summary>
    /// Status of a print job as published in PrintJobNotification.Status: the index of the print
    /// job handler's status words 初始, 进行中, 完成, 失败, 部分失败. The older print path and the
    /// v3 handlers name the same values differently.
    /// </summary>
    public enum PrintJobStatus
    {
        CREATED = 0,
        Ready = 0,
        PROCESSING = 1,
        Doing = 1,
        FINISHED = 2,
        Success = 2,
        Failure = 3,
        PartSuccess = 4
    }
}

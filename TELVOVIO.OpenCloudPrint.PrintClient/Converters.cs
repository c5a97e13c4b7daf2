namespace TELVOVIO.OpenCloudPrint.PrintClient
{
    /// <summary>
    /// 缓存策略
    /// </summary>
    public enum CacheStrategy
    {
        /// <summary>
        /// Members have no explicit values, so RealTime is 0 and is the default of an unassigned
        /// CacheStrategy. Inserting a member before existing ones renumbers the rest.
        /// </summary>
        RealTime,
        CheckLatest,
        LocalMore,
        /// <summary>
        /// 仅从本地读取
        /// </summary>
        LocalOnly
        
    }

    /// <summary>
    /// Values are explicit and skip 2 and 3, so any code casting integers to this enum depends on
    /// these exact numbers. Renumbering changes what stored or compared values mean.
    /// </summary>
    enum VersionEnum
    {
        /// <summary>
        /// 本地版本不存在
        /// </summary>
        LocalVersionIndefinite = 0,//本地版本不存在
        /// <summary>
        /// 服务器上版本不存在
        /// </summary>
        ServerVisionIndefinite = 1,//服务器上版本不存在
        /// <summary>
        /// 本地版本和服务器版本匹配
        /// </summary>
        LocalVersionMatchedServerVision = 4,//本地版本和服务器版本匹配
        /// <summary>
        /// 本地版本大于服务器版本
        /// </summary>
        LocalVersionGreaterThanServerVision = 5,//本地版本大于服务器版本
        /// <summary>
        /// 本地版本小于服务器版本
        /// </summary>
        LocalVersionSmallerThanServerVision = 6,//本地版本小于服务器版本
        /// <summary>
        /// 版本不确定、意外
        /// </summary>
        Indefinite = 7,//版本不确定、意外
    }
}

using Newtonsoft.Json;

namespace TELVOVIO.OpenCloudPrint.Model
{
    /// <summary>
    /// 开放云打印任务密钥对象
    /// </summary>
    public class PrintSecretEntity
    {
        //密钥
        [JsonProperty("token", Order = 1)]
        public string Token { get; set; }
    }
}

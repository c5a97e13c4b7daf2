using System;

namespace TELVOVIO.OpenCloudPrint.Model
{
    /// <summary>
    /// 打印任务创建
    /// </summary>
    public class TelegramContext
    {
        /// <summary>
        /// No attribute, so the JSON key is the property name itself.
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// 打印电文
        /// </summary>
        public string Telegram { get; set; }

        /// <summary>
        /// 前端生成的任务ID
        /// </summary>
        public string TelegramId { get; set; }

        /// <summary>
        /// 发送打印任务时间*
        /// </summary>
        public DateTime RequestTime { get; set; } = DateTime.Now;
    }
}

/*
 * Accepts a print telegram over HTTP and queues it, returning at once without printing it. The
 * printer name comes from the request or the machine's default printer, and is used as the Autofac
 * key for the matching IPrintWrapperService. The telegram is serialized back to JSON and pushed
 * onto that service's PrintQueue; a job is accepted only when the configured "queueSize" is
 * positive and the queue is not above it. PrintResponse carries the outcome back as strings.
 */
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.Model;
using TELVOVIO.OpenCloudPrint.PrintClient;
using System;
using System.Web.Http;
using Newtonsoft.Json;
using TELVOVIO.OpenCloudPrint.IOC;
using Autofac;
using TELVOVIO.OpenCloudPrint.PrintClient.Print;
using System.Drawing.Printing;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.Interfaces.Print;

namespace TELVOVIO.OpenCloudPrint.PrintClient
{
    /// <summary>
    /// 快速打印控制器
    /// </summary>
    [ExceptionHandling]
    public class FastPrintController : ApiController
    {
        //默认的日志组件
        private static ILogFactory log4NetFactory = new Log4NetFactory(@"Config\log4net.config", AppDescriptor.AppName);
        /// <summary>
        /// GetCurrentMethod in a static initializer returns the type initializer, so DeclaringType
        /// is FastPrintController itself. The config path is relative and resolves against the
        /// process's current directory.
        /// </summary>
        private static ILog logger = log4NetFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        // POST api/FastPrint
        /// <summary>
        /// 文档预览或打印方法
        /// </summary>
        /// <param name="telegramEntity">预览或打印的文档</param>
        public PrintResponse Post(OpenCloudTelegramEntity telegramEntity)
        {
            // With a null body the reply is a failure; Key is null here because the entity itself
            // is null.
            if (telegramEntity == null)
            {
                return new PrintResponse()
                {
                    Code = "2",
                    Key = telegramEntity?.Key,
                    Success = "false",
                    Message = "Telegram null",
                    Status = "Failed",
                    Content = string.Empty
                };
            }
            else
            {
                //1.先获取打印机
                string printName = string.IsNullOrEmpty(telegramEntity.Parameters.PrintName) ? new PrintDocument().PrinterSettings.PrinterName : telegramEntity.Parameters.PrintName;

                //2.获取相应打印机的工作组件
                var printservice = PrintContainer.Container.ResolveNamed<IPrintWrapperService>(printName);
                // Stays false unless the job is actually enqueued, and drives every field of the
                // reply below.
                bool queued = false;
                // Autofac's ResolveNamed throws when no service is registered under printName;
                // that exception reaches the ExceptionHandling filter instead of producing a
                // "Discarded" reply.
                if (printservice != null)
                {
                    //3.判断打印队列是否超过配置的上限，超过了则丢弃本次打印任务，否则放入打印队列。
                    int queueSize = Convert.ToInt32(CachUtile.GetValue("queueSize"));
                    // A "queueSize" of zero or below accepts no jobs, so every request is answered
                    // as discarded.
                    if (queueSize > 0)
                    {
                        // The job is refused only when Count is greater than the limit. For
                        // example, with queueSize 5 a queue of 5 still accepts the job and grows
                        // to 6; a queue of 6 refuses it.
                        if (!(printservice.PrintQueue.Count > queueSize))
                        {
                            // Each queued job gets a fresh GUID as ClientId and carries the whole
                            // entity as JSON text, so the consumer must deserialize it again.
                            printservice.PrintQueue.Enqueue(new TelegramContext() { ClientId = Guid.NewGuid().ToString(), Telegram = JsonConvert.SerializeObject(telegramEntity) });
                            queued = true;
                        }
                    }
                }

                // Code is "2" in both outcomes; only Success, Message and Status tell a queued job
                // from a discarded one.
                return new PrintResponse()
                {
                    Code = "2",
                    Key = telegramEntity.Key,
                    Success = queued ? "true" : "false",
                    Message = queued ? "PrintJob Excuted" : "PrintJob Discarded",
                    Status = queued ? "Success" : "Failed",
                    Content = string.Empty
                }; 
            }
        }
    }

    /// <summary>
    /// 打印结果响应对象
    /// </summary>
    public class PrintResponse
    {
        /// <summary>
        /// 打印任务key
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// 结果响应码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 结果是否成功 true false
        /// </summary>
        public string Success { get; set; }
        /// <summary>
        /// 响应时的提示信息
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 响应结果状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 响应的内容
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// 响应结果的详细信息
        /// </summary>
        public Newtonsoft.Json.Linq.JObject DetailInfo { get; set; }

    }
}

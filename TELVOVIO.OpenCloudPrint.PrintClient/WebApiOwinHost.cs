/*
 * Starts and stops the OWIN self-host that serves the Web API configured by Startup. Each
 * operation runs on a background task. The listening address comes from the
 * "WebApiOwinHostAddress" setting, with a built-in local default. owinHostServer holds the running
 * host between a start and a stop, and a restart disposes the old host first. StartOwinHostAsync
 * reports failure as false, not as a faulted task. The two client methods call api/values and
 * api/contact on the same address, replacing a "*" wildcard host with a loopback address.
 */
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using Microsoft.Owin.Hosting;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;

namespace TELVOVIO.OpenCloudPrint.PrintClient
{
    /// <summary>
    /// WebAPI承载器
    /// 也就是WebAPIServer
    /// </summary>
    public class WebApiOwinHost : IWebApiOwinHost
    {
        /// <summary>
        /// 默认的日志组件
        /// </summary>
        private static ILogFactory log4NetFactory = new Log4NetFactory(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// An empty or missing setting uses the default. A configured "*" host works for listening,
        /// but is replaced by a concrete host wherever this address is used to make a request or
        /// open a page.
        /// </summary>
        private string baseAddress = string.IsNullOrEmpty(ConfigurationManager.AppSettings["WebApiOwinHostAddress"]) ? "http://localhost:9112/" : ConfigurationManager.AppSettings["WebApiOwinHostAddress"];

        private IDisposable owinHostServer = null;

        /// <summary>
        /// 启动WebAPIOwin寄宿(也就是启动WebAPIServer)
        /// </summary>
        /// <returns></returns>
        public Task<bool> StartOwinHostAsync()
        {
            return Task.Factory.StartNew(() =>
                {
                    ///第一次启动服务器监听 如果已经启动  先dispose 然后再次启动 避免端口占用问题
                    if (owinHostServer != null)
                    {
                        // Disposing the previous host releases the port before WebApp.Start binds
                        // it again.
                        owinHostServer.Dispose();
                    }
                    //启动服务器监听
                    owinHostServer = WebApp.Start<Startup>(baseAddress);
                    logger.Info("Http service Start,listening on " + baseAddress);
                    // Convert.ToBoolean returns false for a missing setting and accepts "true" in
                    // any case. Any other text throws, which faults the task, so the start is
                    // reported as false even though the host is already listening.
                    if (Convert.ToBoolean(ConfigurationManager.AppSettings["StartWebApiSwagger"]))
                    {
                        Process.Start(baseAddress.Replace("*", "localhost") + "swagger");
                    }
                    return true;
                }
            ).ContinueWith(
                task =>
                {
                    // task.Exception is an AggregateException wrapping the start failure, and
                    // faults from the Swagger step end here too.
                    if (task.IsFaulted)
                    {
                        logger.Error(task.Exception);
                        logger.Info("Http service start error.");
                        return false;
                    }
                    return true;
                }
            );
        }

        /// <summary>
        /// 关闭WebAPIOwin 寄宿(也就是停止WebAPIServer)
        /// </summary>
        /// <returns></returns>
        public Task StopOwinHostAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                // The loop sets the field to null, so its body runs at most once; a later
                // StartOwinHostAsync creates a fresh host.
                while (owinHostServer != null)
                {
                    owinHostServer.Dispose();
                    owinHostServer = null;
                }
                logger.Info("Http host Stop!");
            }
            );
        }

        /// <summary>
        /// get test 
        /// </summary>
        /// <returns></returns>
        public Task RunClientGetAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                // Create HttpClient and make a request to api/values 
                HttpClient client = new HttpClient();
                // Blocks the background thread on the request. A network failure faults the task
                // and is logged by the continuation, not thrown to the caller.
                var response = client.GetAsync(baseAddress.Replace("*", "127.0.0.1") + "api/values").Result;
                logger.Info(response);
                logger.Info(response.Content.ReadAsStringAsync().Result);
            }

            ).ContinueWith(task =>
             {
                 if (task.IsFaulted)
                 {
                     logger.Error(task.Exception);
                 }
             }
            );
        }

        /// <summary>
        /// Has no continuation, so a failed request makes the returned task faulted, and the caller
        /// must observe it. EnsureSuccessStatusCode, for example, throws HttpRequestException on
        /// any non-2xx status.
        /// </summary>
        public Task RunClientPostAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                // Create HttpClient and make a request to api/contact 
                HttpClient client = new HttpClient();
                var contact = new Contact
                {
                    Name = "Test User",
                    Age = 100
                };
                Uri myUri = new Uri(baseAddress.Replace("*", "127.0.0.1") + "api/contact");
                var response = client.PostAsJsonAsync<Contact>(myUri.ToString(), contact).GetAwaiter().GetResult();
                response.EnsureSuccessStatusCode();
                var returnedContact = response.Content.ReadAsAsync<Contact>().GetAwaiter().GetResult();
                logger.Info(String.Format("Result: Name: {0} Age: {1}", returnedContact.Name, returnedContact.Age));
            }
            );
        }
    }

    /// <summary>
    /// Body sent to api/contact and read back from the reply; Name and Age are logged after the
    /// round trip.
    /// </summary>
    public class Contact
    {
        public string Name { get; set; }
        public int Age { get; set; }
    }
}

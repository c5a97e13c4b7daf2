/*
 * Self-hosts the Web API in-process with OWIN at an address from app settings, falling back to a
 * localhost port. Starting replaces any running server, fires two sample client calls without
 * waiting, and may open Swagger in a browser. Stopping disposes the server and clears the handle,
 * so a later start begins clean.
 */
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using Microsoft.Owin.Hosting;
using Swashbuckle.Application;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http.Tracing;

namespace TELVOVIO.OpenCloudPrint.WebApi
{
    public class WebApiOwinHost:IWebApiOwinHost
    {
        static ILogFactory log4NetFactory = new Log4NetFactory("Config\\log4net.config", AppDescriptor.AppName);
        static ILog logger = log4NetFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        string baseAddress = string.IsNullOrEmpty(ConfigurationManager.AppSettings["WebApiOwinHostAddress"]) ? "http://localhost:12022/" : ConfigurationManager.AppSettings["WebApiOwinHostAddress"];
        IDisposable owinHostServer = null;
        public Task<Boolean> StartOwinHostAsync()
        {
            return Task.Factory.StartNew<Boolean>(()=> {
                // Disposing an earlier server first stops it listening before a new one starts on
                // the same address.
                if (owinHostServer!= null)
                {
                    owinHostServer.Dispose();
                }
                owinHostServer = WebApp.Start<Startup>(url: baseAddress);
                logger.Info("OwinHost Start,Listening On " + baseAddress);
                logger.Warn("Open Browser And Turned To Swagger At: " + baseAddress + "/swagger");
                // The sample calls are not awaited; their results only show in the log.
                RunClientGetAsync();
                RunClientPostAsync();
                // A missing setting converts to false; text that is not a boolean throws and makes
                // the start report false although the server is running.
                if (Convert.ToBoolean(ConfigurationManager.AppSettings["StartWebApiSwagger"]))
                {
                    Process.Start(baseAddress.Replace("*", "localhost") + "swagger");
                }
                return true;
            }).ContinueWith<Boolean>(task=> {
                // An exception in the start work is logged and becomes a false result instead of a
                // faulted task.
                if (task.IsFaulted)
                {
                    logger.Error(task.Exception);
                    return false;
                }
                return true;
            });
        }
        public Task StopOwinHostAsync()
        {
            return Task.Factory.StartNew(()=>
            {
                if (owinHostServer != null)
                {
                    owinHostServer.Dispose();
                    owinHostServer = null;
                }
                logger.Info("WebApiOwinHost Stop!");
            });
        }
        public Task RunClientGetAsync()
        {
            return Task.Factory.StartNew(()=>
            {
                var client = new HttpClient();
                var response = client.GetAsync(baseAddress.Replace("*", "127.0.0.1") + "api/values").Result;
                logger.Info(response);
                logger.Info(response.Content.ReadAsStringAsync().Result);
            }).ContinueWith(task=> {
                // Failures such as a refused connection are logged, not rethrown.
                if (task.IsFaulted)
                {
                    logger.Error(task.Exception);
                }
            });
        }
        public Task RunClientPostAsync()
        {
            return Task.Factory.StartNew(()=>
            {
                var client = new HttpClient();
                var contact = new Contact() { Name = "Sample Person", Age = 100 };
                var uri = new Uri(baseAddress.Replace("*", "127.0.0.1") + "api/contact");
                var response = client.PostAsJsonAsync(uri.ToString(), contact).GetAwaiter().GetResult();
                // A non-success status throws here, faulting the returned task before the body is
                // read.
                response.EnsureSuccessStatusCode();
                var newContact = response.Content.ReadAsAsync<Contact>().GetAwaiter().GetResult();
                logger.Info(string.Format("Result: Name: {0} Age: {1}", newContact.Name, newContact.Age));
            });
        }
    }
}

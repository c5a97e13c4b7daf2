using Owin;
using System;
using System.Net.Http;
using System.Web.Http;
using Swashbuckle.Application;

namespace TELVOVIO.OpenCloudPrint.PrintClient
{
    /// <summary>
    /// 服务程序初始化启动对象
    /// </summary>
    public class Startup
    {
        /// <summary>
        /// 配置
        /// </summary>
        /// <param name="appBuilder"></param>
        public void Configuration(IAppBuilder appBuilder)
        {
            HttpConfiguration config = new HttpConfiguration();

            config
            .EnableSwagger(c => c.SingleApiVersion("v1", "TELVOVIO.OpenCloudPrint.Owin.WebAPI"))
            .EnableSwaggerUi();

            //SendDomain is [Serializable], so Web API's own contract resolver would write its private fields (Code, Key...): write the JSON names it declares (code, key...), as the socket's JsonConvert does.
            config.Formatters.JsonFormatter.SerializerSettings.ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver();

            //Add route support, nothing to do with Attribute Routing, just the match rule.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            //Web API finds controllers in the loaded assemblies: load TELVOVIO.OpenCloudPrint.WebApi so its controllers (values, contact, book, HealthCheck, ShutDownServer) are served here too.
            AppDomain.CurrentDomain.Load("TELVOVIO.OpenCloudPrint.WebApi");

            //hook WebAPI when start http server
            appBuilder.UseWebApi(config);

        }
    }
}

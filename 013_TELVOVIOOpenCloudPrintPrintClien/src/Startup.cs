using Owin;
using System;
using System.Net.Http;
using System.Web.Http;
using Swashbuckle.Application;
using TELVOVIO.OpenCloudPrint.PrintClient.Extensions;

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

            //Add route support, nothing to do with Attribute Routing, just the match rule.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            //hook WebAPI when start http server
            appBuilder.UseWebApi(config);

        }
    }
}

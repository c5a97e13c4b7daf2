/*
 * OWIN startup class passed to WebApp.Start: builds one Web API configuration with Swagger docs
 * and UI plus the api/{controller}/{id} route, then adds it to the pipeline.
 */
using System.Web.Http;
using Owin;
using Swashbuckle.Application;

namespace TELVOVIO.OpenCloudPrint.WebApi
{
    public class Startup
    {
        /// <summary>
        /// the configuration method is specified on class startup
        /// </summary>
        public void Configuration(IAppBuilder appBuilder)
        {
            var configuration = new HttpConfiguration();
            configuration.EnableSwagger(c => c.SingleApiVersion("v1", "TELVOVIO.OpenCloudPrint.Owin.WebAPI")).EnableSwaggerUi();
            // For example, api/values/5 reaches ValuesController.Get(int).
            configuration.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
                );
            appBuilder.UseWebApi(configuration);
        }
    }
}

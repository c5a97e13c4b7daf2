// Stand-in for Swashbuckle.Core's Swashbuckle.Application configuration API, which the registry
// does not serve, implementing only the members this project calls. It works on Web API's own
// routing: EnableSwagger maps "swagger/docs/{apiVersion}" (a Swagger 2.0 JSON document built from
// Web API's ApiExplorer) and EnableSwaggerUi maps "swagger" and "swagger/ui/index" (an HTML list
// of the routes), so they are served wherever the HttpConfiguration is hosted.
using System;
using System.Web.Http;

namespace Swashbuckle.Application
{
    public static class HttpConfigurationExtensions
    {
        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration httpConfig, Action<SwaggerDocsConfig> configure)
        {
            if (httpConfig == null) throw new ArgumentNullException(nameof(httpConfig));
            var docsConfig = new SwaggerDocsConfig();
            configure?.Invoke(docsConfig);
            httpConfig.Routes.MapHttpRoute("swagger_docs", "swagger/docs/{apiVersion}", null, null,
                new SwaggerDocsHandler(httpConfig, docsConfig));
            return new SwaggerEnabledConfiguration(httpConfig, docsConfig);
        }
    }

    public class SwaggerDocsConfig
    {
        internal string Version { get; private set; } = "v1";
        internal string Title { get; private set; } = "API";

        /// <summary>Names the one API version the document at swagger/docs/{version} describes.</summary>
        public void SingleApiVersion(string version, string title)
        {
            Version = version ?? throw new ArgumentNullException(nameof(version));
            Title = title ?? throw new ArgumentNullException(nameof(title));
        }
    }

    public class SwaggerEnabledConfiguration
    {
        private readonly HttpConfiguration httpConfig;
        private readonly SwaggerDocsConfig docsConfig;

        internal SwaggerEnabledConfiguration(HttpConfiguration httpConfig, SwaggerDocsConfig docsConfig)
        {
            this.httpConfig = httpConfig;
            this.docsConfig = docsConfig;
        }

        /// <summary>Serves an HTML list of the API's routes at "swagger" and "swagger/ui/index".</summary>
        public void EnableSwaggerUi()
        {
            var page = new SwaggerUiHandler(httpConfig, docsConfig);
            httpConfig.Routes.MapHttpRoute("swagger_ui_shortcut", "swagger", null, null, page);
            httpConfig.Routes.MapHttpRoute("swagger_ui", "swagger/ui/index", null, null, page);
        }
    }
}

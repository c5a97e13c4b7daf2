// Stand-in for Swashbuckle.Core's docs and UI handlers, which the registry does not serve, with
// only what the "swagger/docs/{apiVersion}", "swagger" and "swagger/ui/index" routes need. They
// are Web API route handlers; the page is plain HTML listing the routes of the generated document.
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json.Linq;

namespace Swashbuckle.Application
{
    internal sealed class SwaggerDocsHandler : HttpMessageHandler
    {
        private readonly HttpConfiguration config;
        private readonly SwaggerDocsConfig docs;

        public SwaggerDocsHandler(HttpConfiguration config, SwaggerDocsConfig docs)
        {
            this.config = config;
            this.docs = docs;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            string version = request.GetRouteData()?.Values["apiVersion"] as string;
            if (version != docs.Version)
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    Content = new StringContent("No API version '" + version + "'; this API has '" + docs.Version + "'."),
                });
            JObject document = new SwaggerGenerator(config).Generate(docs, request);
            return Task.FromResult(new HttpResponseMessage
            {
                Content = new StringContent(document.ToString(), Encoding.UTF8, "application/json"),
            });
        }
    }

    /// <summary>
    /// Unlike Swashbuckle, which serves its bundled swagger-ui application at swagger/ui/index and
    /// redirects "swagger" there, this stub answers both routes with the same plain HTML table,
    /// built from a newly generated document on every request.
    /// </summary>
    internal sealed class SwaggerUiHandler : HttpMessageHandler
    {
        private readonly HttpConfiguration config;
        private readonly SwaggerDocsConfig docs;

        public SwaggerUiHandler(HttpConfiguration config, SwaggerDocsConfig docs)
        {
            this.config = config;
            this.docs = docs;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            JObject document = new SwaggerGenerator(config).Generate(docs, request);
            string root = ((string)document["basePath"]).TrimEnd('/') + "/";
            string docsUrl = root + "swagger/docs/" + docs.Version;

            var html = new StringBuilder();
            html.Append("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>")
                .Append(Encode(docs.Title)).Append("</title></head><body>\n<h1>")
                .Append(Encode(docs.Title)).Append(" <small>").Append(Encode(docs.Version)).Append("</small></h1>\n")
                .Append("<p>Swagger 2.0 document: <a href=\"").Append(Encode(docsUrl)).Append("\">")
                .Append(Encode(docsUrl)).Append("</a></p>\n")
                .Append("<table border=\"1\" cellpadding=\"4\">\n<tr><th>Method</th><th>Path</th><th>Operation</th><th>Parameters</th><th>Responses</th></tr>\n");
            foreach (JProperty path in ((JObject)document["paths"]).Properties())
                foreach (JProperty verb in ((JObject)path.Value).Properties())
                {
                    var operation = (JObject)verb.Value;
                    string parameters = string.Join(", ", operation["parameters"]
                        .Select(p => p["name"] + " (" + p["in"] + ((bool)p["required"] ? ", required" : "") + ")"));
                    string responses = string.Join(", ", ((JObject)operation["responses"]).Properties()
                        .Select(r => r.Name + " " + r.Value["description"]));
                    html.Append("<tr><td>").Append(Encode(verb.Name.ToUpperInvariant()))
                        .Append("</td><td>").Append(Encode(root.TrimEnd('/') + path.Name))
                        .Append("</td><td>").Append(Encode((string)operation["operationId"]))
                        .Append("</td><td>").Append(Encode(parameters))
                        .Append("</td><td>").Append(Encode(responses)).Append("</td></tr>\n");
                }
            html.Append("</table>\n</body></html>\n");

            return Task.FromResult(new HttpResponseMessage
            {
                Content = new StringContent(html.ToString(), Encoding.UTF8, "text/html"),
            });
        }

        private static string Encode(string text) => WebUtility.HtmlEncode(text ?? "");
    }
}

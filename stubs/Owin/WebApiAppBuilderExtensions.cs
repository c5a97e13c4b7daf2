// Stand-in for UseWebApi from Microsoft.AspNet.WebApi.Owin, which the registry does not serve
// (it needs the Owin package), implementing only the member this project calls. It hands each
// request to the served Web API (System.Web.Http.HttpServer): it turns the HttpListenerContext into
// an HttpRequestMessage and writes the HttpResponseMessage back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Hosting;
using System.Web.Http.Routing;

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        /// <summary>Serves the Web API routes of configuration. A request that matches no route is
        /// passed on to the handlers added after this one.</summary>
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration)
        {
            if (builder == null) throw new ArgumentNullException(nameof(builder));
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));
            // Disposing the invoker disposes the HttpServer, and that disposes the configuration.
            var invoker = new HttpMessageInvoker(new HttpServer(configuration), disposeHandler: true);
            builder.AppDisposing.Register(invoker.Dispose);
            string virtualPathRoot = builder.PathBase.Length == 0 ? "/" : builder.PathBase;
            return builder.Use(context => ServeAsync(invoker, configuration, virtualPathRoot, context));
        }

        private static async Task<bool> ServeAsync(HttpMessageInvoker invoker, HttpConfiguration configuration,
            string virtualPathRoot, HttpListenerContext context)
        {
            HttpListenerRequest incoming = context.Request;
            using (var request = new HttpRequestMessage(new HttpMethod(incoming.HttpMethod), incoming.Url))
            {
                if (incoming.HasEntityBody)
                    request.Content = new StreamContent(incoming.InputStream);
                foreach (string name in incoming.Headers.AllKeys)
                {
                    string value = incoming.Headers[name];
                    if (!request.Headers.TryAddWithoutValidation(name, value))
                        request.Content?.Headers.TryAddWithoutValidation(name, value);
                }

                bool isLocal = incoming.IsLocal;
                request.Properties[HttpPropertyKeys.IsLocalKey] = new Lazy<bool>(() => isLocal);
                request.SetRequestContext(new HttpRequestContext
                {
                    Configuration = configuration,
                    IsLocal = isLocal,
                    IncludeErrorDetail = configuration.IncludeErrorDetailPolicy == IncludeErrorDetailPolicy.Always
                        || (configuration.IncludeErrorDetailPolicy != IncludeErrorDetailPolicy.Never && isLocal),
                    Principal = context.User,
                    VirtualPathRoot = virtualPathRoot,
                    Url = new UrlHelper(request),
                });

                // Katana's adapter passes the request's cancellation token. Here a client that
                // disconnects does not cancel the call.
                using (HttpResponseMessage response = await invoker.SendAsync(request, CancellationToken.None).ConfigureAwait(false))
                {
                    if (response.StatusCode == HttpStatusCode.NotFound
                        && request.Properties.TryGetValue(HttpPropertyKeys.NoRouteMatched, out object noRoute)
                        && noRoute is bool unmatched && unmatched)
                        return false;
                    await WriteAsync(response, context.Response).ConfigureAwait(false);
                    return true;
                }
            }
        }

        private static async Task WriteAsync(HttpResponseMessage response, HttpListenerResponse outgoing)
        {
            // Reading the body first fixes the Content-Length.
            byte[] body = response.Content == null
                ? new byte[0]
                : await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            outgoing.StatusCode = (int)response.StatusCode;
            if (!string.IsNullOrEmpty(response.ReasonPhrase))
                outgoing.StatusDescription = response.ReasonPhrase;

            IEnumerable<KeyValuePair<string, IEnumerable<string>>> headers = response.Headers;
            if (response.Content != null)
                headers = headers.Concat(response.Content.Headers);
            foreach (var header in headers)
            {
                switch (header.Key.ToLowerInvariant())
                {
                    case "content-length":
                    case "transfer-encoding":
                    case "keep-alive":
                    case "connection":
                        break; // HttpListener writes these itself.
                    case "content-type":
                        outgoing.ContentType = string.Join(", ", header.Value);
                        break;
                    default:
                        foreach (string value in header.Value)
                            outgoing.AppendHeader(header.Key, value);
                        break;
                }
            }
            outgoing.ContentLength64 = body.Length;
            if (body.Length > 0)
                await outgoing.OutputStream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
        }
    }
}

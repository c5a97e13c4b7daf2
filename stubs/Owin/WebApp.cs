// Stand-in for Microsoft.Owin.Hosting's WebApp, which the registry does not serve, implementing
// only the members this project calls. It works on System.Net.HttpListener: a loop accepts each
// request and tries the handlers that the startup code registered on the IAppBuilder.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Owin;

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        /// <summary>Creates a TStartup, calls its public Configuration(IAppBuilder), then listens on url.</summary>
        public static IDisposable Start<TStartup>(string url)
        {
            Type type = typeof(TStartup);
            MethodInfo configure = type.GetMethod("Configuration",
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static, null,
                new[] { typeof(IAppBuilder) }, null);
            if (configure == null)
                throw new EntryPointNotFoundException(type.FullName + " has no public Configuration(IAppBuilder) method.");
            object startup = configure.IsStatic ? null : Activator.CreateInstance(type);
            return Start(url, app =>
            {
                try { configure.Invoke(startup, new object[] { app }); }
                catch (TargetInvocationException ex) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
            });
        }

        /// <summary>Calls startup on a new host, then listens on url ("http://localhost:9000/",
        /// "http://+:9000/" or "http://*:9000/"). Disposing the result stops listening.</summary>
        public static IDisposable Start(string url, Action<IAppBuilder> startup)
        {
            if (url == null) throw new ArgumentNullException(nameof(url));
            if (startup == null) throw new ArgumentNullException(nameof(startup));
            var host = new ListenerHost(url);
            try
            {
                startup(host);
                host.Start();
                return host;
            }
            catch
            {
                host.Dispose();
                throw;
            }
        }

        private sealed class ListenerHost : IAppBuilder, IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly List<Func<HttpListenerContext, Task<bool>>> handlers = new List<Func<HttpListenerContext, Task<bool>>>();
            private readonly CancellationTokenSource disposing = new CancellationTokenSource();

            public ListenerHost(string url)
            {
                string prefix = url.EndsWith("/", StringComparison.Ordinal) ? url : url + "/";
                int scheme = prefix.IndexOf("://", StringComparison.Ordinal);
                if (scheme < 0)
                    throw new ArgumentException("'" + url + "' is not an http:// or https:// address.", nameof(url));
                PathBase = prefix.Substring(prefix.IndexOf('/', scheme + 3)).TrimEnd('/');
                listener.Prefixes.Add(prefix);
            }

            public string PathBase { get; }

            public CancellationToken AppDisposing => disposing.Token;

            public IAppBuilder Use(Func<HttpListenerContext, Task<bool>> handler)
            {
                handlers.Add(handler ?? throw new ArgumentNullException(nameof(handler)));
                return this;
            }

            public void Start()
            {
                listener.Start();
                Task.Run(AcceptLoop);
            }

            private async Task AcceptLoop()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync().ConfigureAwait(false); }
                    catch (Exception) when (!listener.IsListening) { return; }
                    catch (HttpListenerException) { continue; }
                    catch (ObjectDisposedException) { return; }
                    Task.Run(() => Serve(context));
                }
            }

            private async Task Serve(HttpListenerContext context)
            {
                try
                {
                    foreach (var handler in handlers)
                        if (await handler(context).ConfigureAwait(false))
                            return;
                    await WriteText(context.Response, 404, "Not Found").ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Request {0} {1} failed: {2}", context.Request.HttpMethod, context.Request.Url, ex);
                    // Fails harmlessly when the handler had already started the response.
                    try { await WriteText(context.Response, 500, "Internal Server Error").ConfigureAwait(false); }
                    catch (Exception) { }
                }
                finally
                {
                    try { context.Response.Close(); } catch (Exception) { }
                }
            }

            private static async Task WriteText(HttpListenerResponse response, int status, string text)
            {
                byte[] body = Encoding.UTF8.GetBytes(text);
                response.StatusCode = status;
                response.ContentType = "text/plain; charset=utf-8";
                response.ContentLength64 = body.Length;
                await response.OutputStream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
            }

            public void Dispose()
            {
                if (disposing.IsCancellationRequested) return;
                try
                {
                    if (listener.IsListening) listener.Stop();
                    listener.Close();
                }
                catch (ObjectDisposedException) { }
                disposing.Cancel();
            }
        }
    }
}

// Stand-in for the Owin package's IAppBuilder, which the registry does not serve, implementing
// only what this project calls. It works on System.Net.HttpListener. Each middleware is a plain
// handler, and the handlers are tried in the order they were added.
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Owin
{
    public interface IAppBuilder
    {
        /// <summary>Adds a handler that is tried for each request in the order added. It returns
        /// true when it wrote the response, or false to pass the request on to the next handler.</summary>
        IAppBuilder Use(Func<HttpListenerContext, Task<bool>> handler);

        /// <summary>The path the host listens under, "" for the root ("/app" for http://+:80/app/).</summary>
        string PathBase { get; }

        /// <summary>Cancelled when the host returned by WebApp.Start is disposed.</summary>
        CancellationToken AppDisposing { get; }
    }
}

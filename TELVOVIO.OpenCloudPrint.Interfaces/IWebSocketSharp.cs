/*
 * Declares the contracts for the WebSocketSharp servers and clients. The three server contracts
 * differ in how they stop: the secure server has a blocking Stop beside StopAsync(Action), and the
 * plain ones have an awaitable StopAsync. The secure and insecure servers can also send a response
 * to one session. Every client shares the connect, send and close calls of
 * IWebSocketSharpClientBase and adds only an IsAlive flag.
 */
using System;
using System.Threading.Tasks;

namespace TELVOVIO.OpenCloudPrint.Interfaces
{
    /// <summary>
    /// The wss server (certificate) that web pages connect to.
    /// </summary>
    public interface ISecureWebSocketSharpServer
    {
        bool? IsListening { get; }
        Task StartAsync();
        void Stop();
        Task StartAsync(Action action);
        Task StopAsync(Action action);
        /// <summary>
        /// sessionId picks the connected client that gets the response; the action is optional.
        /// </summary>
        Task Send(string sessionId, string reponse, Action action = null);
    }

    /// <summary>
    /// The plain ws server.
    /// </summary>
    public interface IInSecureWebSocketSharpServer
    {
        bool? IsListening { get; }
        Task StartAsync();
        Task StopAsync();
        Task StartAsync(Action action);
        Task StopAsync(Action action);
        Task Send(string sessionId, string reponse, Action action = null);
    }

    /// <summary>
    /// The older plain ws server.
    /// </summary>
    public interface IWebSocketSharpServer
    {
        bool? IsListening { get; }
        Task StartAsync();
        Task StopAsync();
        Task StartAsync(Action action);
        Task StopAsync(Action action);
    }

    /// <summary>
    /// The calls every WebSocketSharp client makes.
    /// </summary>
    public interface IWebSocketSharpClientBase
    {
        Task ConnectAsync();
        void Send(byte[] message);
        void Send(string message);
        /// <summary>
        /// The callback overloads report success through the Action&lt;bool&gt; and return nothing.
        /// The Task overloads below let the caller await instead.
        /// </summary>
        void SendAsync(byte[] message, Action<bool> action);
        void SendAsync(string message, Action<bool> action);
        Task SendAsync(byte[] message);
        Task SendAsync(string message);
        Task CloseAsync();
    }

    public interface ISecureWebSocketSharpClient : IWebSocketSharpClientBase
    {
        bool IsAlive { get; }
    }

    public interface IInSecureWebSocketSharpClient : IWebSocketSharpClientBase
    {
        bool IsAlive { get; }
    }

    public interface IWebSocketSharpClient : IWebSocketSharpClientBase
    {
        /// <summary>
        /// Unlike the secure and insecure clients, this IsAlive is nullable.
        /// </summary>
        bool? IsAlive { get; }
    }
}

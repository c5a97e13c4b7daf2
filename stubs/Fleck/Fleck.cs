// Stand-in for Fleck, which the package registry does not serve. It implements only the members this
// project calls (TELVOVIO.OpenCloudPrint.PrintClient/FleckWebSocketService.cs), and works on the
// served package WebSocketSharp-netstandard: one WebSocketSharp server listens at the location's
// address and port, and each connection's open, message, error and close events are handed to the
// actions that Start's config set on that connection's IWebSocketConnection.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using WebSocketSharp;
using WebSocketSharp.Server;
using SharpServer = WebSocketSharp.Server.WebSocketServer;

namespace Fleck
{
    public enum LogLevel { Debug, Info, Warn, Error }

    /// <summary>How much the server logs (to the console, as WebSocketSharp's logger does).</summary>
    public static class FleckLog
    {
        public static LogLevel Level { get; set; } = LogLevel.Info;

        internal static WebSocketSharp.LogLevel ForSharp()
        {
            switch (Level)
            {
                case LogLevel.Debug: return WebSocketSharp.LogLevel.Debug;
                case LogLevel.Info: return WebSocketSharp.LogLevel.Info;
                case LogLevel.Warn: return WebSocketSharp.LogLevel.Warn;
                default: return WebSocketSharp.LogLevel.Error;
            }
        }
    }

    public interface IWebSocketConnectionInfo
    {
        Guid Id { get; }
        string ClientIpAddress { get; }
        int ClientPort { get; }
    }

    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<Exception> OnError { get; set; }
        Action<string> OnMessage { get; set; }
        Task Send(string message);
        IWebSocketConnectionInfo ConnectionInfo { get; }
    }

    public class WebSocketServer : IDisposable
    {
        private readonly IPAddress _address;
        private readonly int _port;
        private readonly string _path;
        private readonly object _gate = new object();
        private Action<IWebSocketConnection> _config;
        private SharpServer _server;
        private Timer _watch;
        private bool _disposed;

        /// <summary>Checked once a second after Start: a listener that has stopped by itself is started again.</summary>
        public bool RestartAfterListenError { get; set; }

        /// <param name="location">ws://address:port[/path], e.g. ws://0.0.0.0:9113</param>
        /// <param name="supportDualStack">with 0.0.0.0, also listen on IPv6 where the machine has it</param>
        public WebSocketServer(string location, bool supportDualStack = true)
        {
            var uri = new Uri(location);
            if (uri.Scheme != "ws")
                throw new NotSupportedException("Only ws:// locations are supported, not " + uri.Scheme + "://");
            IPAddress address;
            if (!IPAddress.TryParse(uri.DnsSafeHost, out address))
                address = Dns.GetHostAddresses(uri.DnsSafeHost)[0];
            if (supportDualStack && address.Equals(IPAddress.Any) && Socket.OSSupportsIPv6)
                address = IPAddress.IPv6Any; // Linux's sockets on [::] also take IPv4 clients
            _address = address;
            _port = uri.Port > 0 ? uri.Port : 80;
            _path = uri.AbsolutePath;
        }

        public void Start(Action<IWebSocketConnection> config)
        {
            lock (_gate)
            {
                if (_disposed) throw new ObjectDisposedException(nameof(WebSocketServer));
                if (_server != null) throw new InvalidOperationException("The server has already started.");
                _config = config ?? throw new ArgumentNullException(nameof(config));
                Listen();
                if (RestartAfterListenError)
                    _watch = new Timer(_ => RestartIfStopped(), null, 1000, 1000);
            }
        }

        private void Listen()
        {
            var server = new SharpServer(_address, _port, false) { ReuseAddress = true };
            server.Log.Level = FleckLog.ForSharp();
            server.AddWebSocketService(_path, () => new Session(_config));
            server.Start();
            _server = server;
        }

        private void RestartIfStopped()
        {
            lock (_gate)
            {
                if (_disposed || _server == null || _server.IsListening) return;
                try
                {
                    Trace.TraceWarning("Fleck: the listener on port {0} stopped; starting it again.", _port);
                    Listen();
                }
                catch (Exception e)
                {
                    Trace.TraceError("Fleck: restart failed: {0}", e.Message);
                }
            }
        }

        public void Dispose()
        {
            lock (_gate)
            {
                if (_disposed) return;
                _disposed = true;
                _watch?.Dispose();
                try { _server?.Stop(); } // closes each connection, so their OnClose runs
                catch (InvalidOperationException e) { Trace.TraceError("Fleck: stop failed: {0}", e.Message); }
                _server = null;
            }
        }
    }

    /// <summary>One WebSocketSharp session; made per connection, when config runs on its connection.</summary>
    internal sealed class Session : WebSocketBehavior
    {
        private readonly Connection _connection;

        internal Session(Action<IWebSocketConnection> config)
        {
            _connection = new Connection(this);
            config(_connection);
        }

        internal IPEndPoint Client => Context?.UserEndPoint;

        protected override void OnOpen()
        {
            _connection.Capture(Client);
            _connection.OnOpen?.Invoke();
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            // Fleck hands binary frames to OnBinary. This stub drops them.
            if (e.IsText) _connection.OnMessage?.Invoke(e.Data);
        }

        protected override void OnError(WebSocketSharp.ErrorEventArgs e) =>
            _connection.OnError?.Invoke(e.Exception ?? new IOException(e.Message));

        protected override void OnClose(CloseEventArgs e) => _connection.OnClose?.Invoke();

        internal Task SendText(string message)
        {
            var done = new TaskCompletionSource<bool>();
            // Fleck ignores a send on a connection that is closing or closed. Here the returned
            // task fails with InvalidOperationException instead.
            if (State != WebSocketState.Open)
            {
                done.SetException(new InvalidOperationException("The connection is not open."));
                return done.Task;
            }
            SendAsync(message, ok =>
            {
                if (ok) done.TrySetResult(true);
                else done.TrySetException(new IOException("Sending the message failed."));
            });
            return done.Task;
        }
    }

    internal sealed class Connection : IWebSocketConnection, IWebSocketConnectionInfo
    {
        private readonly Session _session;

        internal Connection(Session session) { _session = session; }

        public Action OnOpen { get; set; } = () => { };
        public Action OnClose { get; set; } = () => { };
        public Action<Exception> OnError { get; set; } = e => { };
        public Action<string> OnMessage { get; set; } = m => { };
        public IWebSocketConnectionInfo ConnectionInfo => this;
        public Guid Id { get; } = Guid.NewGuid();

        /// <summary>Taken when the connection opens: the socket's end point is gone once it closes.</summary>
        public string ClientIpAddress { get; private set; }

        public int ClientPort { get; private set; }

        internal void Capture(IPEndPoint client)
        {
            var address = client?.Address;
            if (address != null && address.IsIPv4MappedToIPv6) address = address.MapToIPv4();
            ClientIpAddress = address?.ToString();
            ClientPort = client?.Port ?? 0;
        }

        public Task Send(string message) => _session.SendText(message);
    }
}

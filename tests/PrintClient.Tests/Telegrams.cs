using System;
using System.Collections.Concurrent;
using System.Threading;
using Newtonsoft.Json.Linq;
using WebSocketSharp;

namespace PrintClient.Tests
{
    /// <summary>
    /// Sends telegrams to the started program over a real socket, as a web page does.
    /// </summary>
    public static class Telegrams
    {
        public const string Fleck = "ws://127.0.0.1:9113";
        public const string Secure = "wss://127.0.0.1:9114/print";
        public const string InSecure = "ws://127.0.0.1:9115/print";

        /// <summary>
        /// Sends the text and returns the first reply that matches, or null when none comes in
        /// time.
        /// </summary>
        public static string Ask(string url, string text, Func<string, bool> match = null, int seconds = 60)
        {
            var replies = new BlockingCollection<string>();
            using (var socket = new WebSocket(url))
            {
                if (url.StartsWith("wss"))
                {
                    socket.SslConfiguration.ServerCertificateValidationCallback = (s, c, ch, e) => true;
                }
                socket.OnMessage += (s, e) => replies.Add(e.Data);
                socket.Connect();
                socket.Send(text);
                var until = DateTime.Now.AddSeconds(seconds);
                while (DateTime.Now < until)
                {
                    if (replies.TryTake(out var reply, TimeSpan.FromMilliseconds(200)) && (match == null || match(reply)))
                    {
                        return reply;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Sends the telegram and returns the reply that carries its key.
        /// </summary>
        public static JObject AskByKey(string url, JObject telegram, int seconds = 60)
        {
            var key = (string)telegram["key"];
            var reply = Ask(url, telegram.ToString(), r => r.Contains(key), seconds);
            return reply == null ? null : JObject.Parse(reply);
        }
    }
}

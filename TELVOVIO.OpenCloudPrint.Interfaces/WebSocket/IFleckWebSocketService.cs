using System;
using System.Threading.Tasks;

namespace TELVOVIO.OpenCloudPrint.Interfaces.WebSocket
{
    /// <summary>
    /// The ws server that web pages send telegrams to.
    /// </summary>
    public interface IFleckWebSocketService
    {
        Task StartAsync(Action action = null);
        Task StopAsync(Action action = null);
        Task SendBroadcastReponse(string reponse, Action action = null);
        Task SendReponse(string reponse, Action action = null);
        Task SendReponse(string clientId, string reponse, Action action = null);
    }
}

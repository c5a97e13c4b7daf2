using System.Collections.Concurrent;
using System.Threading.Tasks;
using TELVOVIO.OpenCloudPrint.Model;

namespace TELVOVIO.OpenCloudPrint.Interfaces.Print
{
    /// <summary>
    /// One print queue: telegrams are queued and handled one at a time.
    /// </summary>
    public interface IPrintWrapperService
    {
        ConcurrentQueue<TelegramContext> PrintQueue { get; set; }
        Task StartAsync();
        Task StopAsync();
    }
}

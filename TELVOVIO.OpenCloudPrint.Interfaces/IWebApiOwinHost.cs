using System.Threading.Tasks;

namespace TELVOVIO.OpenCloudPrint.Interfaces
{
    /// <summary>
    /// The self-hosted Web API of the print client.
    /// </summary>
    public interface IWebApiOwinHost
    {
        Task<bool> StartOwinHostAsync();
        Task StopOwinHostAsync();
        Task RunClientGetAsync();
        Task RunClientPostAsync();
    }
}

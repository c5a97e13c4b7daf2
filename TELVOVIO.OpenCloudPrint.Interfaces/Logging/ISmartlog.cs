/*
 * Declares a contract whose implementers expose one awaitable start operation.
 */
using System.Threading.Tasks;

namespace TELVOVIO.OpenCloudPrint.Interfaces.Logging
{
    public interface ISmartlog
    {
        Task StartAsync();
    }
}

using System.Threading.Tasks;

namespace TELVOVIO.OpenCloudPrint.Interfaces
{
    /// <summary>
    /// The Quartz scheduler service the host starts and stops.
    /// </summary>
    public interface IQuartzNetService
    {
        Task Initialize();
        object Scheduler { get; }
        int NumberOfJobsExecuted { get; }
        Task StartAsync();
        Task StopAsync();
        Task PauseAsync();
        Task ResumeAsync();
    }

    /// <summary>
    /// The Quartz dashboard.
    /// </summary>
    public interface ICrystalQuartzService
    {
        Task StartCrystalQuartzAsync();
        Task StopCrystalQuartzAsync();
    }

    /// <summary>
    /// The work that the log clearing job runs.
    /// </summary>
    public interface IClearLogJobImpl
    {
        bool IsAlive { get; set; }
        Task ConnectAsync();
        Task ReadFlagsAsync();
    }
}

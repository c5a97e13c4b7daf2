using System.Collections.Concurrent;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Common
{
    /// <summary>
    /// Names of the dict table entries the settings window reads, and the per-printer control
    /// word set when a paused printer is told to go on.
    /// </summary>
    public class GlobalConstants
    {
        public static readonly string AutoStartup = "autoStartup";
        public static readonly string PausePrint = "pausePrint";
        public static readonly string QueueSize = "queueSize";
        public static readonly string ResourceCacheStrategy = "cacheStrategy";

        /// <summary>
        /// Printer name to its control word, e.g. "继续".
        /// </summary>
        public static ConcurrentDictionary<string, string> PrintControlDict = new ConcurrentDictionary<string, string>();
    }
}

/*
 * Reads the program's strings from its resources through one ResourceManager built from the
 * Resources type on first use. Each property looks up its key in the current UI culture every time
 * it is read.
 */
using System.Resources;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Properties
{
    /// <summary>
    /// The program's own strings (Resources.resx, Resources.en.resx), in the current UI language.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// Stays null until the first read of ResourceManager, and is then reused.
        /// </summary>
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager(typeof(Resources));
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// The lookup runs on every read, so a change of the UI culture shows at the next read; a
        /// key absent from the resources gives null.
        /// </summary>
        internal static string Port9114Used => ResourceManager.GetString("Port9114Used");
        internal static string PortChanged => ResourceManager.GetString("PortChanged");
        internal static string UpdateSuccess => ResourceManager.GetString("UpdateSuccess");
        internal static string BtnRestart => ResourceManager.GetString("BtnRestart");
        internal static string SetAutoStartFailed => ResourceManager.GetString("SetAutoStartFailed");
        internal static string SetAutoStartSuccess => ResourceManager.GetString("SetAutoStartSuccess");
        internal static string CancelAutoStartFailed => ResourceManager.GetString("CancelAutoStartFailed");
        internal static string CancelAutoStartSuccess => ResourceManager.GetString("CancelAutoStartSuccess");
    }
}

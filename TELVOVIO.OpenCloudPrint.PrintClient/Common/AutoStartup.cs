/*
 * Adds or removes a per-user XDG autostart entry, so the desktop session launches the program
 * through Mono at login. Failures are logged, not thrown.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Common
{
    /// <summary>
    /// Starts the program when the user logs in, through an XDG autostart entry
    /// (~/.config/autostart/&lt;program&gt;.desktop) that runs the program under Mono.
    /// </summary>
    public class AutoStartup
    {
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void SetAutoBootup(bool autoBootup)
        {
            string exePath = Application.ExecutablePath;
            string autostartDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "autostart");
            // Enabling and disabling use the same entry, named after the executable without its
            // extension. For example, /opt/app/Client.exe gives Client.desktop.
            string entryPath = Path.Combine(autostartDir, Path.GetFileNameWithoutExtension(exePath) + ".desktop");
            try
            {
                if (autoBootup)
                {
                    // Does nothing when the folder already exists.
                    Directory.CreateDirectory(autostartDir);
                    // Overwrites any earlier entry, and the last empty item ends the file with a
                    // newline. MONO_IOMAP=all lets Mono ignore differences of case and of
                    // backslashes in paths. Path= sets the working folder to the executable's
                    // folder.
                    File.WriteAllText(entryPath, string.Join("\n",
                        "[Desktop Entry]",
                        "Type=Application",
                        "Name=" + Path.GetFileNameWithoutExtension(exePath),
                        "Exec=env MONO_IOMAP=all mono \"" + exePath + "\"",
                        "Path=" + Path.GetDirectoryName(exePath),
                        "Terminal=false",
                        ""));
                }
                else if (File.Exists(entryPath))
                {
                    // Disabling when no entry exists is not an error, and it is still logged.
                    File.Delete(entryPath);
                }
                logger.Info(string.Format("Auto startup {0}: {1}", autoBootup, entryPath));
            }
            catch (Exception ex)
            {
                // Any file or permission error ends here, so the caller never sees an exception.
                logger.Error(string.Format("Auto startup {0} failed: {1}", autoBootup, ex));
            }
        }
    }
}

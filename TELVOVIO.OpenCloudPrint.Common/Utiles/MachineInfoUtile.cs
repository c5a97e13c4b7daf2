using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace TELVOVIO.OpenCloudPrint.Common.Utiles
{
    /// <summary>
    /// Facts about this machine for the heartbeat and the print log, read with portable calls.
    /// </summary>
    public class MachineInfoUtile
    {
        public static string GetClientVersion()
        {
            return AppManagementInfo.GetAppVersion;
        }

        public static string GetMachineName()
        {
            return Environment.MachineName;
        }

        public static string GetOsVersion()
        {
            return Environment.OSVersion.VersionString;
        }

        /// <summary>
        /// The processor's name: the environment's processor identifier, else the first model
        /// name the system lists.
        /// </summary>
        public static string GetCpuName()
        {
            var name = Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER");
            if (string.IsNullOrEmpty(name) && File.Exists("/proc/cpuinfo"))
            {
                name = File.ReadAllLines("/proc/cpuinfo").Where(l => l.StartsWith("model name"))
                    .Select(l => l.Substring(l.IndexOf(':') + 1).Trim()).FirstOrDefault();
            }
            return name ?? string.Empty;
        }

        /// <summary>
        /// A hardware ID for the processor: its name with the core count, as no portable call
        /// reads the processor's serial.
        /// </summary>
        public static string GetCpuId()
        {
            return GetCpuName() + "/" + Environment.ProcessorCount;
        }

        private static NetworkInterface GetActiveInterface()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .FirstOrDefault();
        }

        public static string GetIpAddress()
        {
            var address = GetActiveInterface()?.GetIPProperties().UnicastAddresses
                .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork)?.Address;
            return address?.ToString() ?? "127.0.0.1";
        }

        public static string GetMacAddress()
        {
            var bytes = GetActiveInterface()?.GetPhysicalAddress().GetAddressBytes();
            return bytes == null ? string.Empty : string.Join(":", bytes.Select(b => b.ToString("X2")));
        }
    }
}

using Microsoft.Win32;

namespace TELVOVIO.OpenCloudPrint.Common.Utiles
{
    /// <summary>
    /// The device ID kept in the current user's registry.
    /// </summary>
    public class RegistryKeyUtile
    {
        private const string KeyPath = @"Software\TELVOVIO\OpenCloudPrint";
        private const string UUIDName = "UUID";

        /// <summary>
        /// The stored ID, or null when there is none.
        /// </summary>
        public static string GetUUID()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                return key?.GetValue(UUIDName) as string;
            }
        }

        public static void SetUUID(string uuid)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue(UUIDName, uuid);
            }
        }
    }
}

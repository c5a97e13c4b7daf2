using System.Text;

namespace TELVOVIO.OpenCloudPrint.Common
{
    /// <summary>
    /// Conversions of received socket data for the logs.
    /// </summary>
    public class DataConversion
    {
        /// <summary>
        /// The bytes as upper-case hex, two digits each, for example { 0x0A, 0xFF } gives "0AFF";
        /// null gives an empty string.
        /// </summary>
        public static string ByteArrayToHexString(byte[] data)
        {
            if (data == null) return string.Empty;
            var sb = new StringBuilder(data.Length * 2);
            foreach (var b in data)
            {
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}

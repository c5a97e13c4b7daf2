using System.Globalization;
using System.Text;

namespace TELVOVIO.OpenCloudPrint.Common.Utiles
{
    /// <summary>
    /// Text written as its ASCII codes, two hexadecimal digits a character (the form RFID data
    /// takes), and back.
    /// </summary>
    public class AsciiChangerUtile
    {
        /// <summary>
        /// The text whose codes the value holds, e.g. "4142" gives "AB". Empty for null or empty;
        /// a value that is not such codes is returned as it is.
        /// </summary>
        public static string AsciiToStr(string ascii)
        {
            if (string.IsNullOrEmpty(ascii)) return string.Empty;
            if (ascii.Length % 2 != 0) return ascii;
            var sb = new StringBuilder(ascii.Length / 2);
            for (int i = 0; i < ascii.Length; i += 2)
            {
                if (!byte.TryParse(ascii.Substring(i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte code))
                    return ascii;
                sb.Append((char)code);
            }
            return sb.ToString();
        }
    }
}

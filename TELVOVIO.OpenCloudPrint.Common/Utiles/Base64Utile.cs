using System;
using System.Text;

namespace TELVOVIO.OpenCloudPrint.Common.Utiles
{
    /// <summary>
    /// UTF-8 text to base64 and back.
    /// </summary>
    public class Base64Utile
    {
        /// <summary>
        /// Encodes the text when encode is true, else decodes it.
        /// </summary>
        public static string base64enorde(string text, bool encode = false)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return encode ? Convert.ToBase64String(Encoding.UTF8.GetBytes(text))
                          : Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }

        /// <summary>
        /// The UTF-8 text that the base64 text holds.
        /// </summary>
        public static string Base64Decode(string text)
        {
            return base64enorde(text, false);
        }
    }
}

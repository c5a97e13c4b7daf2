using System;
using System.Security.Cryptography;
using System.Text;

namespace TELVOVIO.OpenCloudPrint.Common.Utiles
{
    /// <summary>
    /// AES decryption of print data: the data is base64 text, the key is text whose UTF-8 bytes
    /// are the AES key (16, 24 or 32 bytes). No IV is given, so the mode is ECB, with PKCS7
    /// padding. The plain text is UTF-8.
    /// </summary>
    public class AESUtile
    {
        public static string Decrypt(string data, string key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;
                using (var decryptor = aes.CreateDecryptor())
                {
                    byte[] cipher = Convert.FromBase64String(data);
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
                }
            }
        }
    }
}

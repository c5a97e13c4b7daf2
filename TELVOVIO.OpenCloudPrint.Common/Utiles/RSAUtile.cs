using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TELVOVIO.OpenCloudPrint.Common.Utiles
{
    /// <summary>
    /// RSA encryption of text that must not stand in the logs in plain form (the received
    /// telegrams). It only encrypts.
    /// </summary>
    public class RSAUtile
    {
        private readonly string publicKeyXml;

        /// <param name="publicKey">An RSA public key in the framework's XML form.</param>
        public RSAUtile(string publicKey)
        {
            publicKeyXml = publicKey;
        }

        /// <summary>
        /// Encrypts the UTF-8 text block by block (PKCS#1 v1.5, each block as long as the key
        /// allows) and returns the joined cipher blocks as base64.
        /// </summary>
        public string Encrypt(string text)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(publicKeyXml);
                var data = Encoding.UTF8.GetBytes(text ?? string.Empty);
                var blockSize = rsa.KeySize / 8 - 11;
                using (var output = new MemoryStream())
                {
                    for (var offset = 0; offset < data.Length; offset += blockSize)
                    {
                        var block = new byte[Math.Min(blockSize, data.Length - offset)];
                        Buffer.BlockCopy(data, offset, block, 0, block.Length);
                        var cipher = rsa.Encrypt(block, false);
                        output.Write(cipher, 0, cipher.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }
    }
}

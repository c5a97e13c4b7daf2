/*
 * Produces the signing headers for a request body, using a key derived from the SHA-256
 * fingerprint of an executable. Each Calculate call draws a fresh 32-byte random salt. The salt
 * chooses the order in which uuid, version, fingerprint, timestamp and body are joined, and it
 * serves as the HMAC-SHA256 key over that text. The salt then leaves only in encrypted form, as
 * AES-CBC output under the fingerprint-derived key and IV. The constructor must succeed in reading
 * the file, because every later call depends on the fingerprint fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.Interfaces;
using System.Reflection;

namespace TELVOVIO.OpenCloudPrint.Common
{
    public class AppSignCalculator
    {
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), "");
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string _uuid;
        private readonly string _version;
        private readonly byte[] _fingerprint;
        private readonly string _fingerprintString;
        private readonly byte[] _aesKey;
        private readonly byte[] _aesIv;
        private static readonly RandomNumberGenerator randomNumberGenerator = RandomNumberGenerator.Create();

        /// <summary>
        /// Reads and hashes the file at path, so an unreadable file throws here and no instance is
        /// created.
        /// </summary>
        public AppSignCalculator(string uuid, string version, string path)
        {
            _uuid = uuid;
            _version = version;
            _fingerprint = CalculateFingerprint(path);
            _fingerprintString = BitConverter.ToString(_fingerprint).Replace("-", "");
            // The 32-byte SHA-256 hash splits into a 16-byte key (AES-128) and a 16-byte IV, taken
            // from its first and second halves.
            _aesKey = new byte[_fingerprint.Length / 2];
            _aesIv = new byte[_fingerprint.Length - _aesKey.Length];

            Array.Copy(_fingerprint, 0, _aesKey, 0, _aesKey.Length);
            Array.Copy(_fingerprint, _aesKey.Length, _aesIv, 0, _aesIv.Length);
        }

        /// <summary>
        /// The timestamp is in Unix milliseconds. The sign and cipher values use the same salt, so
        /// the sign can be verified only once the cipher is decrypted with the fingerprint-derived
        /// key.
        /// </summary>
        public IDictionary<string, string> Calculate(string body)
        {
            var timestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString();
            byte[] salt = GenerateSalt();
            string toSignData = ConcatFactors(salt, _uuid, _version, _fingerprintString, timestamp, body);
            string sign = CalculateSign(salt, Encoding.UTF8.GetBytes(toSignData));
            string cipher = EncryptCipher(salt, _aesKey, _aesIv);
            return new Dictionary<string, string>
            {
                ["uuid"] = _uuid,
                ["version"] = _version,
                ["timestamp"] = timestamp,
                ["sign"] = sign,
                ["cipher"] = cipher
            };
        }

        /// <summary>
        /// CompressSalt returns only 0 or 1, so only two orders exist: forward when the salt parity
        /// is 0, and fully reversed when it is 1.
        /// </summary>
        private static string ConcatFactors(byte[] salt, string uuid, string version, string fingerprint, string timestamp, string body)
        {
            var factorArrangement = CompressSalt(salt);
            if (factorArrangement == 0)
            {
                return uuid + version + fingerprint + timestamp + body;
            }

            return body + timestamp + fingerprint + version + uuid;
        }

        private static byte[] CalculateFingerprint(string path)
        {
            byte[] input = File.ReadAllBytes(path);
            SHA256Managed sha256 = new SHA256Managed();
            sha256.ComputeHash(input);
            return sha256.Hash;
        }

        private static byte[] GenerateSalt()
        {
            byte[] secret = new byte[32];
            randomNumberGenerator.GetBytes(secret);
            return secret;
        }

        /// <summary>
        /// Computes the parity of every bit in the salt. The bytes are first XORed into one byte,
        /// and then each of seven folds XORs the low bit into the next. For example, bytes folding
        /// to 0x03 give 1^1 = 0 (even), while 0x01 gives 1 (odd).
        /// </summary>
        private static int CompressSalt(byte[] bytes)
        {
            var xorResult = 0;
            foreach (byte b in bytes)
            {
                xorResult = xorResult ^ b;
            }

            for (var i = 1; i < 8; i++)
            {
                xorResult = (xorResult & 1) ^ (xorResult >> 1);
            }

            return xorResult & 1;
        }

        private static string CalculateSign(byte[] secret, byte[] data)
        {
            using (var hmac = new HMACSHA256(secret))
            {
                return Convert.ToBase64String(hmac.ComputeHash(data));
            }
        }

        /// <summary>
        /// A 32-byte salt is exactly two AES blocks, so PaddingMode.None works and yields 32 bytes,
        /// which is 44 Base64 characters. Disposing the CryptoStream flushes the final block before
        /// ToArray is called.
        /// </summary>
        private static string EncryptCipher(byte[] salt, byte[] aesKey, byte[] aesIv)
        {

            AesCryptoServiceProvider aes = new AesCryptoServiceProvider();
            aes.Key = aesKey;
            aes.IV = aesIv;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.None;
            ICryptoTransform AESEncrypt = aes.CreateEncryptor();
            var cipherStream = new MemoryStream();
            using (var cryptoStream = new CryptoStream(cipherStream, AESEncrypt, CryptoStreamMode.Write))
            {
                cryptoStream.Write(salt, 0, salt.Length);
            }

            return Convert.ToBase64String(cipherStream.ToArray());
        }
    }
}

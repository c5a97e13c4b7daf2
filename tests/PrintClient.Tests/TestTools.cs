using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using TELVOVIO.OpenCloudPrint.Common;

namespace PrintClient.Tests
{
    /// <summary>
    /// Helpers the test classes share: the cups-pdf folder, CUPS, processes, polling and the
    /// remote services' stand-in on 9180.
    /// </summary>
    public static class TestTools
    {
        public const string Stand = "http://127.0.0.1:9180";

        /// <summary>
        /// Print data as an "encrypt" document carries it: base64 of the AES (ECB) cipher of the
        /// JSON, a dot, and the token the secret service knows the key by.
        /// </summary>
        public static string EncryptPrintData(string json, string key, string token)
        {
            using (var aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.Mode = System.Security.Cryptography.CipherMode.ECB;
                var plain = Encoding.UTF8.GetBytes(json);
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length)) + "." + token;
            }
        }
        private static readonly string PdfDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");

        /// <summary>The PDF files in ~/PDF, where CUPS writes its jobs.</summary>
        public static string[] PdfFiles() => Directory.Exists(PdfDir) ? Directory.GetFiles(PdfDir, "*.pdf") : new string[0];

        /// <summary>
        /// The PDF files that CUPS wrote since the snapshot, once its queue is empty again: at
        /// least expected of them, or what came before the time ran out.
        /// </summary>
        public static string[] NewPdfs(string[] before, int expected, int seconds = 30)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            string[] added;
            do
            {
                Thread.Sleep(500);
                WaitCupsIdle();
                added = PdfFiles().Except(before).ToArray();
            } while (added.Length < expected && DateTime.Now < until);
            return added;
        }

        public static void WaitCupsIdle()
        {
            for (int i = 0; i < 600 && Run("lpstat", "-o").Trim() != ""; i++) Thread.Sleep(100);
        }

        public static int PdfPages(string pdf) =>
            int.Parse(Run("pdfinfo", $"\"{pdf}\"").Split('\n').First(l => l.StartsWith("Pages:")).Substring(6).Trim());

        /// <summary>Runs the program (with the input on its stdin) and returns its output.</summary>
        public static string Run(string file, string args, string input = null)
        {
            var start = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = input != null };
            using (var process = Process.Start(start))
            {
                if (input != null)
                {
                    process.StandardInput.Write(input);
                    process.StandardInput.Close();
                }
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>Checks the condition until it holds or the time runs out; returns its last value.</summary>
        public static bool Until(Func<bool> condition, int seconds = 15)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            bool done;
            while (!(done = condition()) && DateTime.Now < until) Thread.Sleep(100);
            return done;
        }

        /// <summary>The requests the stand-in received that match, in order.</summary>
        public static JObject[] Record(Func<JObject, bool> match)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
                return JArray.Parse(client.DownloadString(Stand + "/_record")).Cast<JObject>().Where(match).ToArray();
        }

        /// <summary>
        /// Checks the recorded request's signature (AppSignCalculator) with the stand-in's own check,
        /// given the file the program hashes (the one AppManagementInfo.GetAppSignPath names); "True" when it holds.
        /// </summary>
        public static string SignatureVerifies(JObject request)
        {
            var stand = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../stubs/remote_server"));
            var exe = AppManagementInfo.GetAppSignPath;
            var script = $"import json,sys,types; sys.path.insert(0,'{stand}'); import server; server.ARGS=types.SimpleNamespace(sign_file=sys.argv[1]); " +
                "x=json.load(sys.stdin); print(server.check_sign(x['query'], x['body'].encode())['ok'])";
            return Run("python3", $"-c \"{script}\" \"{exe}\"", request.ToString()).Trim();
        }
    }
}

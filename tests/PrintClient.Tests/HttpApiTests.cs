/*
 * Sends requests to the Web API the running program hosts on localhost:9112 and checks the
 * replies, the PDFs that reach the PDF printer, the print job table, the logs and the shutdown
 * route. Send builds each request; Json also requires 200 OK and parses the body. Print tests take
 * a snapshot of TestTools.PdfFiles before sending, then wait for the first new file and read its
 * page size with pdfinfo. The shutdown test starts a second copy of the program on port 9116 in a
 * temporary folder, so ending it leaves the shared one running.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.DataAccess;
using TELVOVIO.OpenCloudPrint.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print;
using Xunit;

namespace PrintClient.Tests
{
    /// <summary>
    /// The Web API host the start sets up (http://localhost:9112/): the print and fast-print
    /// controllers, the WebApi project's controllers, the API description and the exception filter.
    /// </summary>
    [Collection("Program")]
    public class HttpApiTests
    {
        /// <summary>
        /// Must match the program's configured address; the shutdown test replaces this exact text
        /// with port 9116.
        /// </summary>
        private const string Host = "http://localhost:9112/";
        /// <summary>
        /// One client serves all tests; its two-minute limit also bounds each health poll in the
        /// shutdown test.
        /// </summary>
        private static readonly System.Net.Http.HttpClient http = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromMinutes(2) };

        public HttpApiTests(ProgramFixture program)
        {
        }

        /// <summary>
        /// Content is set only for a non-null body, as UTF-8 JSON; Result blocks until the reply
        /// arrives.
        /// </summary>
        private static HttpResponseMessage Send(HttpMethod method, string path, string body = null)
        {
            var request = new HttpRequestMessage(method, Host + path);
            if (body != null) request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            return http.SendAsync(request).Result;
        }

        /// <summary>
        /// A JObject is sent as its JSON text; "" is sent as empty content, not as no content.
        /// </summary>
        private static JToken Json(HttpMethod method, string path, object body = null)
        {
            var response = Send(method, path, body?.ToString());
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JToken.Parse(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// A version 2 telegram: the sample template by URL, the sample data as plain ("app") data.
        /// </summary>
        private static JObject Telegram(string orderType, string key, string printName = "PDF")
        {
            // The sample data is read as text and sent as a string in printData.
            var data = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../stubs/remote_server/data/sample-printdata.json"));
            return new JObject
            {
                ["orderType"] = orderType, ["key"] = key, ["version"] = "2",
                ["parameters"] = new JObject
                {
                    ["printName"] = printName,
                    ["contents"] = new JArray(new JObject
                    {
                        ["dataType"] = "app", ["printData"] = data,
                        ["tempUrl"] = "http://127.0.0.1:9180/templates/sample.json"
                    })
                }
            };
        }

        /// <summary>
        /// The page size pdfinfo reads from the first PDF that CUPS writes after before.
        /// </summary>
        private static string NewPdfPageSize(string[] before)
        {
            // Polls every 300 ms for up to 60 s and returns null if no new PDF yields a "Page
            // size:" line in that time.
            var until = DateTime.Now.AddSeconds(60);
            while (DateTime.Now < until)
            {
                // Files not in the earlier snapshot are the ones written since.
                var file = TestTools.PdfFiles().Except(before).FirstOrDefault();
                // A file that pdfinfo cannot yet size gives no line, and the loop tries again.
                var size = file == null ? null : TestTools.Run("pdfinfo", "\"" + file + "\"").Split('\n').FirstOrDefault(l => l.StartsWith("Page size:"));
                if (size != null) return size;
                Thread.Sleep(300);
            }
            return null;
        }

        [Fact]
        public void PrintCommandsAnswerPrintersVersionAndUUID()
        {
            // Printers come twice: comma-joined in content and as an array in detailinfo.printers.
            var printers = Json(HttpMethod.Post, "api/print", new JObject { ["orderType"] = "GET_Printers", ["key"] = "h-printers" });
            Assert.Equal("h-printers", (string)printers["key"]);
            Assert.Equal(string.Join(",", PrintNames.GetLocalPrinter()), (string)printers["content"]);
            Assert.Contains("PDF", printers["detailinfo"]["printers"].Values<string>());

            var version = Json(HttpMethod.Post, "api/print", new JObject { ["orderType"] = "GET_Version", ["key"] = "h-version" });
            // Cast to string, a JSON true would read "True", so this expects the text "true".
            Assert.Equal("true", (string)version["success"]);
            Assert.Equal(ConfigurationManager.AppSettings["Version"], (string)version["content"]);

            var uuid = Json(HttpMethod.Post, "api/print", new JObject { ["orderType"] = "GET_UUID", ["key"] = "h-uuid" });
            Assert.Equal(AppManagementInfo.GetUUID(), (string)uuid["content"]);
        }

        [Fact]
        public void PrintTelegramPrintsOnThePdfPrinter()
        {
            var before = TestTools.PdfFiles();
            // A unique key keeps each run's print request distinct.
            var reply = Json(HttpMethod.Post, "api/print", Telegram("Print", "h-print-" + Guid.NewGuid().ToString("N")));
            Assert.Equal("true", (string)reply["success"]);
            Assert.Equal("1-1", (string)reply["detailinfo"]["total"]);
            // The template's 100mm x 150mm page.
            Assert.Equal("Page size:       283 x 425 pts", NewPdfPageSize(before));
        }

        [Fact]
        public void PreviewReplyCarriesTheImages()
        {
            // Preview replies carry code "8".
            var reply = Json(HttpMethod.Post, "api/print", Telegram("PRE_View", "h-preview"));
            Assert.Equal("8", (string)reply["code"]);
            Assert.Equal("true", (string)reply["success"]);
            // Both the content and detailinfo.imgdata hold base64 images and are checked in the
            // same way.
            foreach (var base64 in new[] { (string)reply["content"], (string)reply["detailinfo"]["imgdata"] })
            {
                using (var image = new Bitmap(new MemoryStream(Convert.FromBase64String(base64))))
                {
                    // Close to 390 x 600 pixels, the template's 2:3 page.
                    Assert.InRange(image.Width, 380, 400);
                    Assert.InRange(image.Height, 590, 610);
                    // The order number's barcode is drawn in black below the title.
                    Assert.Contains(Enumerable.Range(45, 200), x => image.GetPixel(x, 85).GetBrightness() < 0.3);
                }
            }
        }

        [Fact]
        public void EmptyBodyAnswersTelegramNull()
        {
            // An empty body still gets 200 OK, with the error in the reply.
            var reply = Json(HttpMethod.Post, "api/print", "");
            Assert.Equal("Telegram null", (string)reply["message"]);
            Assert.Equal("false", (string)reply["success"]);
        }

        [Fact]
        public void FastPrintQueuesOnlyWhenQueueSizeIsSet()
        {
            // Unique keys keep job rows from earlier runs from matching.
            string unqueued = "h-fast-unset-" + Guid.NewGuid().ToString("N"), queued = "h-fast-set-" + Guid.NewGuid().ToString("N");
            // Saved so the finally block can restore it for other tests.
            var shipped = CachUtile.GetValue("queueSize");
            try
            {
                // Without queueSize, FastPrint discards the job; its replies use capitalized
                // Message and Success.
                CachUtile.Delete("queueSize");
                var reply = Json(HttpMethod.Post, "api/FastPrint", Telegram("Print", unqueued));
                Assert.Equal("PrintJob Discarded", (string)reply["Message"]);
                Assert.Equal("false", (string)reply["Success"]);

                CachUtile.Add("queueSize", shipped);
                var before = TestTools.PdfFiles();
                Assert.Equal("PrintJob Excuted", (string)Json(HttpMethod.Post, "api/FastPrint", Telegram("Print", queued))["Message"]);
                // Waits until the job table marks this key FINISHED.
                Assert.True(TestTools.Until(() => new PrintJobManager().GetList(x => x.job_id == queued).Any(x => x.status == (int)PrintJobStatus.FINISHED), 60));
                // 100 mm is 100 / 25.4 × 72 ≈ 283.5 pt and 150 mm ≈ 425.2 pt, shown by pdfinfo as
                // 283 x 425.
                Assert.Equal("Page size:       283 x 425 pts", NewPdfPageSize(before));
                // The printer's queue runs in order: the first telegram would have come first.
                Assert.Empty(new PrintJobManager().GetList(x => x.job_id == unqueued));
            }
            finally
            {
                // Runs whether or not an assertion failed.
                CachUtile.Add("queueSize", shipped);
            }
        }

        [Fact]
        public void ExceptionReachesTheFilterAndIsLogged()
        {
            // A unique printer name lets the log search find this run's line only.
            var printer = "NoSuchPrinter" + Guid.NewGuid().ToString("N");
            var response = Send(HttpMethod.Post, "api/FastPrint", Telegram("Print", "h-noprinter", printer).ToString());
            // The exception filter answers 500, with the exception's type name in the body.
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("ComponentNotRegisteredException", response.Content.ReadAsStringAsync().Result);
            // Searches every .log file in Log/Info, not only the newest one.
            var logs = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "Info"), "*.log");
            Assert.Contains(logs.SelectMany(File.ReadAllLines),
                l => l.Contains("ERROR TELVOVIO.OpenCloudPrint.PrintClient.ExceptionHandlingAttribute") && l.Contains(printer));
        }

        [Fact]
        public void SampleControllersAnswer()
        {
            var values = Json(HttpMethod.Get, "api/values").Values<string>().ToList();
            Assert.Equal(2, values.Count);
            Assert.StartsWith("value1", values[0]);

            var contact = new JObject { ["Name"] = "Ann", ["Age"] = 42 };
            // The contact controller echoes the posted object.
            Assert.True(JToken.DeepEquals(contact, Json(HttpMethod.Post, "api/contact", contact)));

            var id = Guid.NewGuid().ToString("N");
            // "Id1" is present before anything is posted; the posted id must then appear as well.
            Assert.Contains("Id1", Json(HttpMethod.Get, "api/book").Select(b => (string)b["Id"]));
            Json(HttpMethod.Post, "api/book", new JArray(new JObject { ["Id"] = id, ["Title"] = "T" }));
            Assert.Contains(id, Json(HttpMethod.Get, "api/book").Select(b => (string)b["Id"]));

            // HealthCheck returns a JSON boolean.
            Assert.True((bool)Json(HttpMethod.Get, "api/HealthCheck"));
        }

        [Fact]
        public void SwaggerDescribesTheRoutes()
        {
            // Each route is paired with the one method the description must list for it.
            var routes = new Dictionary<string, string>
            {
                ["/api/Print"] = "post", ["/api/FastPrint"] = "post", ["/api/Values"] = "get", ["/api/Contact"] = "post",
                ["/api/Book"] = "post", ["/api/HealthCheck"] = "get", ["/api/ShutDownServer"] = "get"
            };
            // The Swagger UI page must list each path in a table cell, and the JSON description
            // must have the path with that method.
            var page = Send(HttpMethod.Get, "swagger").Content.ReadAsStringAsync().Result;
            var paths = Json(HttpMethod.Get, "swagger/docs/v1")["paths"];
            foreach (var route in routes)
            {
                Assert.Contains("<td>" + route.Key + "</td>", page);
                // The null-conditional makes a missing path fail this assertion instead of
                // throwing.
                Assert.NotNull(paths[route.Key]?[route.Value]);
            }
        }

        /// <summary>
        /// The built program started once more, on its own address (http://localhost:9116/), in a
        /// folder of links to the test folder's files, so that it ends without ending the tests
        /// (its sockets and dashboard find their ports taken and log it). A request from another
        /// address than the one it listens on is refused.
        /// </summary>
        [Fact]
        public void ShutDownServerEndsTheProgram()
        {
            // A unique temporary folder, deleted in finally.
            var dir = Path.Combine(Path.GetTempPath(), "printclient-shutdown-" + Guid.NewGuid().ToString("N"));
            // cp -as recreates the folders and fills them with symbolic links to the test folder's
            // files; "/." copies the contents and not the folder itself.
            Process.Start("cp", "-as \"" + AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/.\" \"" + dir + "\"").WaitForExit();
            Process program = null;
            try
            {
                // Removed so the second program creates its own Resources and Log instead of
                // reaching the test folder's through links.
                foreach (var own in new[] { "Resources", "Log" }.Select(d => Path.Combine(dir, d)).Where(Directory.Exists))
                    Directory.Delete(own, true);
                // Mono reads the config beside the exe's real path: both are real files here.
                var exe = Path.Combine(dir, "TELVOVIO.OpenCloudPrint.PrintClient.exe");
                // The config is read through its link before the link is deleted, and the address
                // is switched to 9116.
                var text = File.ReadAllText(exe + ".config").Replace("http://localhost:9112/", "http://localhost:9116/");
                File.Delete(exe);
                File.Delete(exe + ".config");
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TELVOVIO.OpenCloudPrint.PrintClient.exe"), exe);
                File.WriteAllText(exe + ".config", text);
                // Started with the temporary folder as the working directory, so relative paths
                // resolve inside it.
                program = Process.Start(new ProcessStartInfo("mono", "TELVOVIO.OpenCloudPrint.PrintClient.exe") { WorkingDirectory = dir, UseShellExecute = false });

                // Waits up to 90 s for HealthCheck to answer "true"; refused connections surface
                // as AggregateException and are retried every 500 ms.
                var until = DateTime.Now.AddSeconds(90);
                while (DateTime.Now < until && !program.HasExited)
                {
                    try { if (http.GetStringAsync("http://localhost:9116/api/HealthCheck").Result == "true") break; }
                    catch (AggregateException) { Thread.Sleep(500); }
                }
                // The program must still be running when the wait ends.
                Assert.False(program.HasExited);
                // From 127.0.0.2, the listener being on 127.0.0.1: refused, and the program goes on.
                using (var other = new System.Net.Sockets.TcpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0)))
                {
                    other.Connect("127.0.0.1", 9116);
                    // A raw HTTP/1.1 request written by hand; only the status line is read back.
                    var ask = Encoding.ASCII.GetBytes("GET /api/ShutDownServer HTTP/1.1\r\nHost: localhost:9116\r\nConnection: close\r\n\r\n");
                    other.GetStream().Write(ask, 0, ask.Length);
                    Assert.Equal("HTTP/1.1 403 Forbidden", new StreamReader(other.GetStream()).ReadLine());
                }
                // The refused request must not have stopped the program.
                Assert.False(program.HasExited);
                try { http.GetAsync("http://localhost:9116/api/ShutDownServer").Wait(); }
                catch (AggregateException) { } // the program may end before it answers
                // Waits up to 30 000 ms for the exit, which must report code 0.
                Assert.True(program.WaitForExit(30000));
                Assert.Equal(0, program.ExitCode);
            }
            finally
            {
                // Kills the program only if a failure left it running.
                if (program != null && !program.HasExited) program.Kill();
                Directory.Delete(dir, true);
            }
        }
    }
}

/*
 * These tests send version-3 telegrams over the socket at Telegrams.Fleck to the program the
 * shared fixture started, and wait for the reply that carries the request ID. They check up to
 * four things: the reply JSON, the PDF files CUPS writes to ~/PDF, the main window's grid rows for
 * the job, and the request log of the HTTP service at TestTools.Stand. Private helpers build each
 * telegram: Task wraps documents with caller fields and an output config, and Doc, FileDoc and
 * Encrypted build the documents. Tests that count new PDFs first wait for the CUPS queue to empty
 * and take a snapshot, so jobs from earlier tests are not counted.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PrintClient.Tests
{
    /// <summary>
    /// Version 3 telegrams over ws://127.0.0.1:9113: "print" by template code (plain and encrypted
    /// data) to the PDF printer or to an image, "fileprint" of PDF files, and their error replies.
    /// </summary>
    [Collection("Program")]
    public class V3Tests
    {
        /// <summary>
        /// This is shared by every test. Callers that change orderNo clone it first, so it stays
        /// "SO-0001" here.
        /// </summary>
        private static readonly JObject Data = JObject.Parse("{orderNo:'SO-0001',qrUrl:'https://example.com/o/1',goods:[{name:'Widget',qty:2}]}");
        private readonly ProgramFixture program;

        public V3Tests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void PrintByTemplateCodeWithEncryptedDataMakesOnePdfJob()
        {
            // The token is random, so the secret request for this test can be picked out of the
            // log by its body.
            var token = Guid.NewGuid().ToString("N");
            // Without waiting for the queue first, a job still pending from another test could
            // land after the snapshot and be counted as new.
            TestTools.WaitCupsIdle();
            var before = TestTools.PdfFiles();
            var id = NewId();
            // One PDF output gets two documents. The first is plain. The second is encrypted with
            // a 16-character key, which is 16 UTF-8 bytes and so an AES-128 key.
            var reply = Send("print", id, Task(Pdf(), Doc("d1", Data), Encrypted("d2", "StubAesKey-16chr", token)));

            Assert.Equal("1000", (string)reply["code"]);
            // Single requires exactly one new file, so both documents must come out as one CUPS
            // job.
            var pdf = TestTools.NewPdfs(before, 1).Single();
            Assert.Equal(2, TestTools.PdfPages(pdf));
            var png = Path.GetTempFileName();
            // At 20 dpi, pdftoppm writes "<png>-1.png" and "<png>-2.png" beside the temp file.
            // That is enough to tell the pages apart.
            TestTools.Run("pdftoppm", $"-png -r 20 \"{pdf}\" \"{png}\"");
            var pages = new[] { png + "-1.png", png + "-2.png" }.Select(File.ReadAllBytes).ToArray();
            // The empty temp file from GetTempFileName is deleted too.
            foreach (var f in new[] { png, png + "-1.png", png + "-2.png" }) File.Delete(f);
            Assert.NotEqual(pages[0], pages[1]); // SO-0001 and the decrypted SO-0002

            // Rows are formatted as Status|PrintName|Num|Note. The task gives one row with Num 2
            // and an empty note.
            var rows = GridRows(id);
            Assert.Equal(new[] { "完成|PDF|2|" }, rows);

            // The gateway report must carry the telegram's requestId as its key, with the task's
            // result code and page count.
            var log = WaitForRecord(r => ((string)r["path"]).StartsWith("/gateway") && (string)r["json"]?["key"] == id);
            Assert.Equal("1000", (string)log["json"]["printStatus"]);
            Assert.Equal(2, (int)log["json"]["totalPrintCount"]);
            // The secret request for the token, signed with the fingerprint of the signing copy of the program.
            var secret = WaitForRecord(r => (string)r["path"] == "/secret/retrieve" && ((string)r["body"]).Contains(token));
            // The python check uses the file that AppManagementInfo.GetAppSignPath names, which is
            // the file the program hashes.
            Assert.Equal("True", TestTools.SignatureVerifies(secret));
        }

        [Fact]
        public void PrintToImageReturnsTheRenderedDocumentsStacked()
        {
            var second = (JObject)Data.DeepClone();
            second["orderNo"] = "SO-0002";
            // Output type "2" with fileRatio "1" asks for an image in the reply instead of a
            // printer job.
            var reply = Send("print", NewId(), Task(new JArray(new JObject { ["outputType"] = "2", ["fileRatio"] = "1" }), Doc("i1", Data), Doc("i2", second)));

            Assert.Equal("1000", (string)reply["code"]);
            var output = reply["detail"]["output"][0];
            Assert.Equal("png", (string)output["fileType"]);
            using (var image = new Bitmap(new MemoryStream(Convert.FromBase64String((string)output["fileData"]))))
            {
                // 100 x 150 mm pages, one under the other, 5 apart.
                Assert.Equal(394, image.Width);
                // Each page is 591 pixels high, plus a 5-pixel gap: 2 × 591 + 5 = 1187.
                Assert.Equal(2 * 591 + 5, image.Height);
                // A row across each page's barcode, drawn from its own orderNo.
                Func<int, string> page = top => string.Concat(Enumerable.Range(20, 250).Select(x => image.GetPixel(x, top + 85).R < 128 ? "1" : "0"));
                Assert.Contains("1", page(0));
                // The second page starts at 591 + 5 = 596. Its row must differ because its orderNo
                // is "SO-0002".
                Assert.NotEqual(page(0), page(596));
            }
        }

        [Fact]
        public void FilePrintPrintsBase64AndUrlPdfsAndNamesTheUnsupportedType()
        {
            var url = TestTools.Stand + "/files/sample.pdf";
            // The same PDF is sent once inline as base64 and once by URL, so both source modes
            // print the same file.
            var base64 = Convert.ToBase64String(new WebClient().DownloadData(url));
            TestTools.WaitCupsIdle();
            var before = TestTools.PdfFiles();
            var reply = Send("fileprint", NewId(), Task(Pdf(), FileDoc("f1", "pdf", "base64", base64), FileDoc("f2", "pdf", "url", url), FileDoc("f3", "docx", "url", url)));

            // Code "1001" means part of the task printed. Only the docx document is listed, with
            // its error code.
            Assert.Equal("1001", (string)reply["code"]);
            Assert.Equal("部分成功,失败1条", (string)reply["message"]);
            // JToken.EqualityComparer compares the whole structure, so any extra printer or info
            // entry fails the test.
            Assert.Equal(JToken.Parse("[{printer:'PDF',info:[{documentId:'f3',error:'JDE0100001'}]}]"), reply["detail"]["output"], JToken.EqualityComparer);
            // Each PDF document becomes its own one-page job, so two new files are expected.
            var printed = TestTools.NewPdfs(before, 2);
            Assert.Equal(2, printed.Length);
            Assert.All(printed, f => Assert.Equal(1, TestTools.PdfPages(f)));

            // Nothing printed: the last error is the reply's code and message.
            reply = Send("fileprint", NewId(), Task(Pdf(), FileDoc("f4", "docx", "url", url)));
            // When no document prints, the reply takes its code and message from the last
            // document's error.
            Assert.Equal("1002", (string)reply["code"]);
            Assert.Equal("不支持的文件类型", (string)reply["message"]);
        }

        [Fact]
        public void FilePrintOfManyDocumentsStillPrintsTheLast()
        {
            // 59 documents whose local file is gone fail on their own; the 60th prints.
            var docs = Enumerable.Range(1, 59).Select(n => FileDoc("g" + n, "pdf", "path", "/nonexistent/" + n + ".pdf")).ToList();
            // The 60 documents come after 59 failures; a limit or stop on the number of errors
            // would keep this one from printing.
            docs.Add(FileDoc("last", "pdf", "url", TestTools.Stand + "/files/sample.pdf"));
            TestTools.WaitCupsIdle();
            var before = TestTools.PdfFiles();
            var reply = Send("fileprint", NewId(), Task(Pdf(), docs.ToArray()));

            Assert.Equal("1001", (string)reply["code"]);
            // The info list holds only failures, so "last" must be absent from it.
            Assert.DoesNotContain(reply["detail"]["output"][0]["info"], i => (string)i["documentId"] == "last");
            Assert.Single(TestTools.NewPdfs(before, 1));
        }

        [Fact]
        public void PrintRejectsMissingCallerFieldsAndTooManyDocuments()
        {
            var task = Task(Pdf(), Doc("e1", Data));
            // An empty string is refused the same way a missing field is.
            task["callSystem"] = "";
            var reply = Send("print", NewId(), task);
            Assert.Equal("1002", (string)reply["code"]);
            Assert.Equal("callSystem入参不能为空", (string)reply["message"]);

            task = Task(Pdf(), Doc("e1", Data));
            task.Remove("operator");
            Assert.Equal("operater入参不能为空", (string)Send("print", NewId(), task)["message"]);

            // printDocumentsLimit (200): 201 documents are refused, 200 go on to their templates.
            var bad = Doc("e2", Data);
            // An unknown template makes each document fail on its own, without printing anything.
            bad["templateCode"] = "no-such-template";
            // 201 is one over the limit, so the whole task is refused before any template is
            // looked up.
            reply = Send("print", NewId(), Task(Pdf(), Enumerable.Repeat(bad, 201).ToArray()));
            Assert.Equal("请求不受支持或文档数量超出上限", (string)reply["message"]);
            // 200 is within the limit; each document then fails on its template, and the task
            // reports all failed.
            reply = Send("print", NewId(), Task(Pdf(), Enumerable.Repeat(bad, 200).ToArray()));
            Assert.Equal("1002", (string)reply["code"]);
            Assert.Equal("全部失败", (string)reply["message"]);
        }

        [Fact]
        public void DocumentsThatFailCountAsPartOrAllOfTheTask()
        {
            // An unknown template code fails its document; the other one prints.
            var bad = Doc("x1", Data);
            bad["templateCode"] = "no-such-template";
            var id = NewId();
            // One good document and one bad one give the partial code "1001".
            var reply = Send("print", id, Task(Pdf(), Doc("ok", Data), bad));
            Assert.Equal("1001", (string)reply["code"]);
            Assert.Equal("部分失败，失败1条", (string)reply["message"]);
            var info = reply["detail"]["output"][0]["info"].Single();
            Assert.Equal("x1", (string)info["documentId"]);
            Assert.Contains("template not found", (string)info["message"]);
            // The grid note counts the failed documents, while Num still counts both.
            Assert.Equal(new[] { "部分失败|PDF|2|失败1条" }, GridRows(id));

            // Data encrypted with another key: the only document fails with the decrypt error.
            id = NewId();
            // The token is fresh and the key is wrong, so decryption of the only document fails.
            reply = Send("print", id, Task(Pdf(), Encrypted("x2", "WrongAesKey-16ch", Guid.NewGuid().ToString("N"))));
            Assert.Equal("1002", (string)reply["code"]);
            // When every document fails, errors are listed under detail.errors instead of under
            // output info.
            var error = reply["detail"]["errors"].Single();
            Assert.Equal("x2", (string)error["documentId"]);
            Assert.StartsWith("[JDE0006003]", (string)error["message"]);
            Assert.Equal(new[] { "失败|PDF|1|" }, GridRows(id));
        }

        /// <summary>
        /// The "v3-" prefix plus a GUID makes the ID unique; Send picks the reply by searching for
        /// it.
        /// </summary>
        private static string NewId() => "v3-" + Guid.NewGuid().ToString("N");

        private static JObject Send(string cmd, string id, JObject task)
        {
            var telegram = new JObject { ["version"] = "3", ["cmd"] = cmd, ["requestId"] = id, ["task"] = task };
            // The first reply containing the ID within 120 s is taken; other messages on the
            // socket are skipped.
            var reply = Telegrams.Ask(Telegrams.Fleck, telegram.ToString(), r => r.Contains(id), 120);
            // A null reply means no answer came in time, and the test stops here.
            Assert.NotNull(reply);
            return JObject.Parse(reply);
        }

        /// <summary>
        /// Output type "0" sends the job to the printer named "PDF".
        /// </summary>
        private static JArray Pdf() => new JArray(new JObject { ["outputType"] = "0", ["printerName"] = "PDF" });

        /// <summary>
        /// The caller fields are filled by default so tests can blank or remove one at a time.
        /// </summary>
        private static JObject Task(JArray outputs, params JObject[] documents) => new JObject
        {
            ["callSystem"] = "wms", ["printLocation"] = "desk", ["operator"] = "tester",
            ["outputConfig"] = outputs, ["documents"] = new JArray(documents)
        };

        /// <summary>
        /// printData is the JSON as a string, not a nested object, matching what Encrypted replaces
        /// with ciphertext.
        /// </summary>
        private static JObject Doc(string id, JObject data) => new JObject
        {
            ["documentId"] = id, ["templateCode"] = "sample", ["printData"] = data.ToString()
        };

        private static JObject FileDoc(string id, string type, string mode, string source) => new JObject
        {
            ["documentId"] = id, ["fileType"] = type, ["fileSrcMode"] = mode, ["fileSrcData"] = source
        };

        /// <summary>
        /// A document whose data is AES-ECB (PKCS7) encrypted with the key, followed by ".token".
        /// </summary>
        private static JObject Encrypted(string id, string key, string token)
        {
            // Changing orderNo to "SO-0002" makes the decrypted page render differently from the
            // plain one.
            var data = (JObject)Data.DeepClone();
            data["orderNo"] = "SO-0002";
            var doc = Doc(id, data);
            doc["dataType"] = "encrypt";
            doc["printData"] = TestTools.EncryptPrintData(data.ToString(), key, token);
            return doc;
        }

        /// <summary>
        /// The helper waits up to 20 s for a first row with this JobID, then pauses 500 ms before
        /// reading, so later changes to the row can land.
        /// </summary>
        private string[] GridRows(string jobId)
        {
            Func<DataGridViewRow[]> rows = () => program.MainForm.PrintJobGrid.Rows.Cast<DataGridViewRow>().Where(r => (string)r.Cells["JobID"].Value == jobId).ToArray();
            program.WaitFor(() => rows().Length > 0);
            Thread.Sleep(500);
            // The cells are read and joined on the window thread, since the grid belongs to it.
            return program.OnWindow(() => rows().Select(r => $"{r.Cells["Status"].Value}|{r.Cells["PrintName"].Value}|{r.Cells["Num"].Value}|{r.Cells["Note"].Value}").ToArray());
        }

        private static JObject WaitForRecord(Func<JObject, bool> match)
        {
            JObject found = null;
            // Until polls the request log for up to 30 s. The last match is returned, so the
            // newest request wins when several match.
            Assert.True(TestTools.Until(() => (found = TestTools.Record(match).LastOrDefault()) != null, 30), "not recorded");
            return found;
        }
    }
}

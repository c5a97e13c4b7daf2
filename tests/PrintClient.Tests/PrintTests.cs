/*
 * Sends print, preview, 2.0-form and version 3 telegrams to the running client and checks what
 * came out. A printed job is found as the one new PDF CUPS wrote. It is rendered to PNG with
 * pdftoppm and read back, either by decoding its barcode and QR code or by counting dark pixels in
 * fixed rectangles. Previews are decoded from the base64 images in the reply. Each send first
 * waits for CUPS to go idle, so a PDF from an earlier job is not taken for this one. The last
 * tests call GraphicsElementLocator, UnitTransform and ErrorMessageProcess in-process instead of
 * over a socket.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.DataAccess;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Print;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases;
using Xunit;
using ZXing;
using ZXing.Common;

namespace PrintClient.Tests
{
    /// <summary>
    /// Print, preview and the 2.0 format over ws://127.0.0.1:9113; printed jobs are read back from
    /// the cups-pdf folder (~/PDF), previews from the reply.
    /// </summary>
    [Collection("Program")]
    public class PrintTests
    {
        private const string TemplateUrl = "http://127.0.0.1:9180/templates/sample.json";
        /// <summary>
        /// The template text is read from the stub server's data folder, relative to the test
        /// binaries, so tests can embed or edit it.
        /// </summary>
        private static readonly string Sample = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../stubs/remote_server/data/templates/sample.json"));
        private readonly ProgramFixture program;

        public PrintTests(ProgramFixture program) => this.program = program;

        /// <summary>
        /// Builds one record for sample.json. orderNo and qrUrl are the texts Codes expects in the
        /// barcode and the QR code. goods holds the given number of rows, row i named "Row i" with
        /// qty i.
        /// </summary>
        private static JObject Record(int n, int rows) => new JObject
        {
            ["orderNo"] = "SO-000" + n, ["qrUrl"] = "https://example.com/o/SO-000" + n,
            ["goods"] = new JArray(Enumerable.Range(1, rows).Select(i => new JObject { ["name"] = "Row " + i, ["qty"] = i }))
        };

        /// <summary>
        /// tempUrl is a JToken, so one helper can send a URL string, a {_code} object or an inline
        /// {content} object. When no data is given, two records go out, with 2 and 3 goods rows.
        /// </summary>
        private static JObject Telegram(string orderType, JToken tempUrl, string printer = "PDF", JArray data = null) => new JObject
        {
            ["key"] = "t4-" + Guid.NewGuid().ToString("N"), ["orderType"] = orderType, ["dataType"] = "app",
            ["parameters"] = new JObject { ["printName"] = printer, ["tempUrl"] = tempUrl, ["printData"] = data ?? new JArray(Record(1, 2), Record(2, 3)) }
        };

        /// <summary>
        /// Sends the telegram and returns its reply with the PDF file that CUPS wrote for it (the file
        /// new since CUPS was last idle, as CUPS titles every job "Untitled"), or null when none came.
        /// </summary>
        private static (JObject reply, string pdf) AskAndCollectPdf(JObject telegram, Func<string, bool> match = null, bool expectPdf = true)
        {
            // CUPS writes the file after the reply. So the set of PDFs is taken once CUPS is idle,
            // and the new file is looked for afterwards.
            TestTools.WaitCupsIdle();
            var before = TestTools.PdfFiles();
            var text = Telegrams.Ask(Telegrams.Fleck, telegram.ToString(), match ?? (r => r.Contains((string)telegram["key"])));
            Assert.NotNull(text);
            // The wait for a PDF is 20 seconds when one is expected and 2 seconds when none should
            // appear. SingleOrDefault gives null when none came.
            return (JObject.Parse(text), TestTools.NewPdfs(before, 1, expectPdf ? 20 : 2).SingleOrDefault());
        }

        // One page of the PDF at 100 dpi, where one pixel is one print unit of the template.
        private static Bitmap Page(string pdf, int page)
        {
            // A random prefix keeps repeated calls from reading each other's PNG. With
            // -singlefile, pdftoppm writes prefix.png without a page-number suffix.
            string prefix = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            TestTools.Run("pdftoppm", $"-png -r 100 -singlefile -f {page} -l {page} {pdf} {prefix}");
            // The bitmap is copied before the file is deleted, because a Bitmap loaded from a file
            // keeps that file open.
            using (var file = new Bitmap(prefix + ".png")) { File.Delete(prefix + ".png"); return new Bitmap(file); }
        }

        /// <summary>
        /// The stream is left open, because GDI+ reads from it for the bitmap's lifetime.
        /// </summary>
        private static Bitmap FromBase64(string base64) => new Bitmap(new MemoryStream(Convert.FromBase64String(base64)));

        // The texts of the barcode and the QR code drawn on the page (where sample.json places them).
        private static string[] Codes(Bitmap page)
        {
            var reader = new BarcodeReader { AutoRotate = false, Options = new DecodingOptions { TryHarder = true } };
            // Each code is cropped to the rectangle where sample.json places it, so the reader
            // sees one code per call. A failed decode gives null.
            Func<Rectangle, string> read = r => reader.Decode(page.Clone(r, page.PixelFormat))?.Text;
            return new[] { read(new Rectangle(10, 45, 270, 80)), read(new Rectangle(275, 10, 115, 110)) };
        }

        // Dark pixels within the rectangle (or pixels darker than the given brightness).
        private static int Ink(Bitmap page, int x, int y, int w, int h, float below = 0.5f) =>
            Enumerable.Range(x, w).Sum(i => Enumerable.Range(y, h).Count(j => page.GetPixel(i, j).GetBrightness() < below));

        private void AssertJobRecorded(string key, string status, string printer)
        {
            // The grid row shows up on the window some time after the reply. So the row is polled
            // with WaitFor, and its cell is read through OnWindow.
            Func<DataGridViewRow> row = () => program.MainForm.PrintJobGrid.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => (string)r.Cells["JobID"].Value == key);
            Assert.True(program.WaitFor(() => row() != null));
            Assert.Equal(status, program.OnWindow(() => row().Cells["Status"].Value));
            // The printer is checked in the job table, taking the key's last row.
            Assert.Equal(printer, new PrintJobManager().GetList(x => x.job_id == key).Last().print_name);
        }

        private static void AssertSamplePages(string pdf)
        {
            Assert.NotNull(pdf);
            // Two records give two pages. Page n must carry record n's codes, so page order is
            // checked as well.
            Assert.Equal(2, TestTools.PdfPages(pdf));
            for (int n = 1; n <= 2; n++)
            {
                using (var page = Page(pdf, n))
                {
                    Assert.Equal(new[] { "SO-000" + n, "https://example.com/o/SO-000" + n }, Codes(page));
                }
            }
        }

        [Theory]
        [InlineData("url")]
        [InlineData("inline")]
        [InlineData("code")]
        public void PrintOfTwoRecordsLandsAsTwoPdfPages(string templateFrom)
        {
            // "url" fetches the template from the stub server, "code" names it by template code,
            // and "inline" sends sample.json's text itself.
            JToken tempUrl = templateFrom == "url" ? (JToken)TemplateUrl
                : templateFrom == "code" ? new JObject { ["_code"] = "sample" }
                : new JObject { ["content"] = Sample };
            var telegram = Telegram("Print", tempUrl);
            var (reply, pdf) = AskAndCollectPdf(telegram);

            Assert.Equal("true", (string)reply["success"]);
            Assert.Equal(PrintTypes.RETURN_OK, (string)reply["status"]);
            // total is the record count, then the pages produced or images returned: 2-2 here, and
            // 2-1 for a single preview.
            Assert.Equal("2-2", (string)reply["detailinfo"]["total"]);
            AssertSamplePages(pdf);
            AssertJobRecorded((string)telegram["key"], "完成", "PDF");
        }

        [Theory]
        [InlineData("PRE_View", 1)]
        [InlineData("PRE_View:multi", 2)]
        public void PreviewRepliesWithThePageImages(string orderType, int images)
        {
            // A preview prints nothing, so the PDF wait is short and must find no file.
            var (reply, pdf) = AskAndCollectPdf(Telegram(orderType, TemplateUrl), expectPdf: false);

            Assert.Null(pdf);
            // PRE_View answers with code 8 and one image. PRE_View:multi answers with code 9 and
            // one image per record, as comma-separated base64.
            Assert.Equal(orderType == "PRE_View" ? "8" : "9", (string)reply["code"]);
            Assert.Equal("2-" + images, (string)reply["detailinfo"]["total"]);
            var parts = ((string)reply["content"]).Split(',');
            Assert.Equal(images, parts.Length);
            for (int n = 1; n <= images; n++)
            {
                using (var image = FromBase64(parts[n - 1]))
                {
                    // 393 by 590 is the 100mm by 150mm page in hundredths of an inch: 100 / 25.4 ×
                    // 100 ≈ 393.7 and 150 / 25.4 × 100 ≈ 590.6, truncated.
                    Assert.Equal(new Size(393, 590), image.Size);
                    Assert.Equal(new[] { "SO-000" + n, "https://example.com/o/SO-000" + n }, Codes(image));
                }
            }
        }

        [Fact]
        public void LocalPreviewOfAKeyWithSlashesIsSavedInThePreviewFolder()
        {
            var picData = CachUtile.GetValue("picData");
            // With picData set to local, the reply names an image path in detailinfo.imgpath.
            CachUtile.Add("picData", "local");
            try
            {
                var telegram = Telegram("PRE_View", TemplateUrl);
                // Substring(3) drops "t4-". The key becomes "t4/" plus id, and the expected path
                // "t4" plus id shows that the slash is dropped from the saved name.
                var id = ((string)telegram["key"]).Substring(3);
                telegram["key"] = "t4/" + id;
                var (reply, _) = AskAndCollectPdf(telegram, expectPdf: false);

                Assert.Equal("true", (string)reply["success"]);
                Assert.StartsWith(Application.StartupPath + @"\Preview\t4" + id, (string)reply["detailinfo"]["imgpath"]);
                // libgdiplus saves to the path as written (backslashes in the name), so the image is
                // found by its name beside the program's folder.
                Assert.Contains(id, TestTools.Run("find", $"\"{Path.GetDirectoryName(Application.StartupPath)}\" -maxdepth 3 -name \"*{id}*\" -print -delete"));
            }
            finally
            {
                // Restores the cached picData even when an assertion fails.
                CachUtile.Add("picData", picData);
            }
        }

        [Fact]
        public void PdfOrderPrintsAsPrintWithTheShippedSettings()
        {
            // This test holds only while EnablePDFPrint is not "true". In that case a PDF order
            // replies with code 2 and prints the same two pages a Print order does.
            Assert.NotEqual("true", ConfigurationManager.AppSettings["EnablePDFPrint"]);
            var (reply, pdf) = AskAndCollectPdf(Telegram("PDF", TemplateUrl));

            Assert.Equal("2", (string)reply["code"]);
            Assert.Equal("true", (string)reply["success"]);
            AssertSamplePages(pdf);
        }

        [Fact]
        public void UnknownPrinterFallsBackToTheDefaultPrinter()
        {
            // NoSuchPrinter is not a CUPS destination. The job still prints two pages and is
            // recorded under the default printer's name.
            var telegram = Telegram("Print", TemplateUrl, "NoSuchPrinter");
            var (reply, pdf) = AskAndCollectPdf(telegram);

            Assert.Equal("true", (string)reply["success"]);
            Assert.Equal(2, TestTools.PdfPages(pdf));
            AssertJobRecorded((string)telegram["key"], "完成", PrintNames.DefaultPrinter);
        }

        /// <summary>
        /// The 2.0 form: one printData entry per order, with customizedPrintData as a JSON string
        /// rather than an object, and outputType 0 sending output to printer PDF.
        /// </summary>
        private static JObject V2(string taskId) => new JObject
        {
            ["taskID"] = taskId, ["appKey"] = "app1", ["operator"] = "op1", ["templateCode"] = "sample",
            ["printData"] = new JArray(new[] { 1, 2 }.Select(n => new JObject { ["orderNum"] = "SO-000" + n, ["customizedPrintData"] = Record(n, 2).ToString() })),
            ["outputConfig"] = new JArray(new JObject { ["outputType"] = "0", ["printerName"] = "PDF" })
        };

        [Fact]
        public void V2FormatPrintsAndAnswersWithItsTaskId()
        {
            var taskId = "t4-" + Guid.NewGuid().ToString("N");
            // 2.0 replies carry no key, so the taskID is the mark.
            var (reply, pdf) = AskAndCollectPdf(V2(taskId), r => r.Contains(taskId));

            Assert.Equal(taskId, (string)reply["taskID"]);
            // In this form code is a number, unlike the string codes of the 1.x form.
            Assert.Equal(200, (int)reply["code"]);
            Assert.Equal("PDF", (string)reply["result"][0]["printerName"]);
            // successfulOrderNumber lists the orderNum values in order.
            Assert.Equal(new[] { "SO-0001", "SO-0002" }, reply["result"][0]["successfulOrderNumber"].Select(t => (string)t));
            AssertSamplePages(pdf);
        }

        [Fact]
        public void V2FormatWithoutTemplateCodeAndDataGets401NamingThem()
        {
            var taskId = "t4-" + Guid.NewGuid().ToString("N");
            var telegram = V2(taskId);
            telegram.Remove("templateCode");
            telegram.Remove("printData");
            var (reply, pdf) = AskAndCollectPdf(telegram, r => r.Contains(taskId), false);

            Assert.Null(pdf);
            Assert.Equal(401, (int)reply["code"]);
            // msg lists each missing field after a comma, templateCode first and then printData.
            Assert.StartsWith(",templateCode,printData", (string)reply["msg"]);
        }

        [Theory]
        [InlineData("no-template", "JDE0000700")]
        [InlineData("no-printData", "JDE0001000")]
        public void BrokenTelegramIsAnsweredAsFailedAndPrintsNothing(string fault, string code)
        {
            // An unreachable template URL fails with JDE0000700. Removing printData fails with
            // JDE0001000.
            var telegram = Telegram("Print", fault == "no-template" ? "http://127.0.0.1:9/none.json" : TemplateUrl);
            if (fault == "no-printData") ((JObject)telegram["parameters"]).Remove("printData");
            var (reply, pdf) = AskAndCollectPdf(telegram, expectPdf: false);

            Assert.Null(pdf);
            Assert.Equal("false", (string)reply["success"]);
            Assert.Contains("[" + code + "]", reply["detailinfo"].ToString());
            // A failed job still gets a grid row with the failed status and the printer named in
            // the telegram.
            AssertJobRecorded((string)telegram["key"], "失败", "PDF");
        }

        [Fact]
        public void DataEncryptedWithAnotherKeyFailsAndTheLogLeavesOutTheKey()
        {
            var key = "t4-" + Guid.NewGuid().ToString("N");
            // printData is encrypted with a key other than the client's, so decrypting it fails
            // with JDE0006003.
            var content = new JObject { ["dataType"] = "encrypt", ["printData"] = TestTools.EncryptPrintData(Record(1, 1).ToString(), "WrongAesKey-16ch", key), ["tempUrl"] = TemplateUrl };
            // This version 2 form carries each document under parameters.contents with its own
            // dataType and tempUrl.
            var telegram = new JObject { ["orderType"] = "Print", ["key"] = key, ["version"] = "2", ["parameters"] = new JObject { ["printName"] = "PDF", ["contents"] = new JArray(content) } };
            var (reply, pdf) = AskAndCollectPdf(telegram, expectPdf: false);

            Assert.Null(pdf);
            Assert.Equal("[JDE0006003] 动态数据解密失败", (string)reply["message"]);
            JObject log = null;
            // TestTools.Record returns the requests the stub server received. The request sent to
            // a /gateway path for this key is polled for up to 30 seconds.
            Assert.True(TestTools.Until(() => (log = TestTools.Record(r => ((string)r["path"]).StartsWith("/gateway") && (string)r["json"]?["key"] == key).LastOrDefault()) != null, 30));
            Assert.Contains("JDE0006003", (string)log["json"]["errorMessage"]);
            // The base64 form of the client's own key must appear nowhere in the logged request.
            Assert.DoesNotContain(Convert.ToBase64String(Encoding.UTF8.GetBytes("StubAesKey-16chr")), log.ToString());
        }

        [Fact]
        public void LongTableRunsOntoPagesThatRepeatHeaderAndFooter()
        {
            // The sample's jtable under a page header and footer, with tables running onto further pages.
            var table = JObject.Parse(Sample)["items"].First(i => (string)i["type"] == "jtable");
            // At top 50 and 480 high, the table leaves room for the header band above it and the
            // footer band near 545. headerAlwaysRender repeats the table head on each page.
            table["top"] = 50; table["height"] = 480; table["headerAlwaysRender"] = "true";
            // A band of type pageheader or pagefooter, 45 high, starting 5 above top, holding one
            // 14-point text at top.
            Func<int, string, JObject> band = (top, text) => JObject.Parse($"{{'type':'page{text}','top':{top - 5},'height':45,'children':[{{'type':'text','left':20,'top':{top},'width':300,'height':30,'fontSize':14,'content':'{text}'}}]}}");
            var template = new JObject { ["width"] = "100mm", ["height"] = "150mm", ["pageFilter"] = "1", ["items"] = new JArray(band(5, "header"), band(550, "footer"), table) };
            var data = new JArray(Record(1, 60));
            // Header text and footer text of the page that starts at top: about the same on every page.
            Func<Bitmap, int, int[]> headerFooter = (image, top) => new[] { Ink(image, 20, top + 5, 300, 30), Ink(image, 20, top + 545, 300, 30) };
            // Each count must exceed 50 and lie within a tenth of the reference count, so the
            // bands appear on every page in the same place.
            Action<int[], int[]> same = (a, b) => Assert.True(a.Zip(b, (x, y) => x > 50 && Math.Abs(x - y) <= x / 10).All(ok => ok), $"{a[0]},{a[1]} vs {b[0]},{b[1]}");
            // 60 rows of 20 units, 23 on a page: three pages, each with the header, the footer and rows.
            var (_, pdf) = AskAndCollectPdf(Telegram("Print", new JObject { ["content"] = template.ToString() }, data: data));
            Assert.Equal(3, TestTools.PdfPages(pdf));
            int[] first;
            using (var page = Page(pdf, 1)) first = headerFooter(page, 0);
            for (int n = 1; n <= 3; n++)
            {
                using (var page = Page(pdf, n))
                {
                    same(first, headerFooter(page, 0));
                    // Ink below the header from y 100 shows that rows were drawn on that page.
                    Assert.True(Ink(page, 20, 100, 355, 40) > 300, "rows on page " + n);
                }
            }

            // The preview stacks the pages, 5 pixels apart.
            var (reply, _) = AskAndCollectPdf(Telegram("PRE_View:multi", new JObject { ["content"] = template.ToString() }, data: data), expectPdf: false);
            using (var image = FromBase64((string)reply["content"]))
            {
                Assert.Equal(3 * 590, image.Height);
                // Pages in the stacked image start at 0, 595 and 1190, so each page's bands are
                // compared with the first page's.
                same(headerFooter(image, 0), headerFooter(image, 595));
                same(headerFooter(image, 0), headerFooter(image, 1190));
            }

            // The same as a version 3 task, by a template code put in the template cache: the rows
            // of the second page run down to the footer.
            var code = "t4-" + Guid.NewGuid().ToString("N");
            // The cache entry uses the key that a template lookup by code would use, so the task's
            // templateCode resolves to this template, stored base64-encoded by Base64Utile.
            CachUtile.Add("template_" + ConfigurationManager.AppSettings["GetTemplateContentCodeURL"] + "?tempCode=" + code, Base64Utile.base64enorde(template.ToString(), true));
            var id = "v3-" + Guid.NewGuid().ToString("N");
            // The version 3 task carries one document whose printData is the single record as a
            // JSON string.
            var task = new JObject
            {
                ["callSystem"] = "wms", ["printLocation"] = "desk", ["operator"] = "tester", ["outputConfig"] = new JArray(new JObject { ["outputType"] = "0", ["printerName"] = "PDF" }),
                ["documents"] = new JArray(new JObject { ["documentId"] = "d1", ["templateCode"] = code, ["printData"] = data[0].ToString() })
            };
            (_, pdf) = AskAndCollectPdf(new JObject { ["version"] = "3", ["cmd"] = "print", ["requestId"] = id, ["task"] = task }, r => r.Contains(id));
            Assert.Equal(3, TestTools.PdfPages(pdf));
            // On page 2 the rows fill y 505 to 540, just above the footer band.
            using (var page = Page(pdf, 2)) Assert.True(Ink(page, 20, 505, 355, 35) > 300, "rows down to the footer");
        }

        [Fact]
        public void ItemsBelowALongTableEndItsPrintAndPreview()
        {
            // The sample's html table, running onto further pages, with a text in mixed case and an
            // item of no type below it: the text is drawn once the table has ended.
            var table = JObject.Parse(Sample)["items"].First(i => (string)i["type"] == "html");
            table["top"] = 20;
            var end = JObject.Parse("{'type':'Text','left':290,'top':500,'width':90,'height':25,'fontSize':14,'content':'END'}");
            // The typeless item at top 500 sits beside END and must not stop END from being drawn.
            var template = new JObject { ["width"] = "100mm", ["height"] = "150mm", ["pageFilter"] = "1", ["items"] = new JArray(table, end, new JObject { ["type"] = "", ["top"] = 500 }) };
            var data = new JArray(Record(1, 60));
            var (_, pdf) = AskAndCollectPdf(Telegram("Print", new JObject { ["content"] = template.ToString() }, data: data));
            int pages = TestTools.PdfPages(pdf);
            // Html row heights are not fixed here, so a range of page counts is accepted. END must
            // be on the last page.
            Assert.InRange(pages, 2, 5);
            using (var page = Page(pdf, pages)) Assert.True(Ink(page, 290, 500, 90, 25) > 50, "END on the last page");

            var (reply, _) = AskAndCollectPdf(Telegram("PRE_View:multi", new JObject { ["content"] = template.ToString() }, data: data), expectPdf: false);
            using (var image = FromBase64((string)reply["content"]))
            {
                Assert.Equal(pages * 590, image.Height);
                // In the stacked preview the last page starts at (pages − 1) × 595, so END lies
                // 500 below that.
                Assert.True(Ink(image, 290, (pages - 1) * 595 + 500, 90, 25) > 50, "END on the last preview page");
            }
        }

        [Theory]
        [InlineData("{'type':'water','left':20,'top':20,'width':300,'height':60,'content':'WATERMARK'}")]
        [InlineData("{'type':'jtext','left':20,'top':20,'width':300,'height':60,'value':'No font size'}")]
        [InlineData("{'type':'paging','left':20,'top':50,'width':300,'content':'Page # / &'}")]
        [InlineData("{'type':'line','left':20,'top':50,'lineWidth':'2','orient':'h','length':'50mm'}")]
        [InlineData("{'type':'jtable','left':20,'top':20,'width':300,'height':60,'border':'true','hideSummary':'false','summaryRow':[[{'width':300,'height':40,'show':'true','children':[{'type':'text','value':'TOTAL','height':40,'fontSize':20}]}]]}")]
        public void ElementMissingAnOptionalPropertyIsDrawn(string element)
        {
            // Each case leaves out one property its element could carry, for example fontSize for
            // jtext. pageFilter is set to 0 here.
            var template = new JObject { ["width"] = "100mm", ["height"] = "150mm", ["pageFilter"] = "0", ["items"] = new JArray(JObject.Parse(element)) };
            var (reply, _) = AskAndCollectPdf(Telegram("PRE_View", new JObject { ["content"] = template.ToString() }, data: new JArray(Record(1, 1))), expectPdf: false);
            using (var image = FromBase64((string)reply["content"]))
            {
                // A threshold of 0.9 also counts light grey, so faint output such as a watermark
                // still registers. More than 150 such pixels must fall in the 300 by 60 box.
                Assert.True(Ink(image, 20, 20, 300, 60, 0.9f) > 150, element);
            }
        }

        [Fact]
        public void PagesRenderedAtOnceKeepTheirOwnOffsets()
        {
            // A jtable of five empty rows (no text: libgdiplus draws no text on two threads at
            // once) drawn on several pages at once, each page shifted down by 0 or 200.
            var table = JObject.Parse("{'type':'jtable','left':20,'top':135,'width':355,'height':300,'border':'true','lists':[" + string.Join(",", Enumerable.Repeat("[{'width':355,'height':8,'show':'true'}]", 5)) + "]}");
            // Sixteen blank pages, each with its own Graphics, are drawn on by sixteen tasks at
            // once.
            var pages = Enumerable.Range(0, 16).Select(n => new Bitmap(393, 590)).ToArray();
            var graphics = pages.Select(Graphics.FromImage).ToArray();
            foreach (var g in graphics) g.Clear(Color.White);
            // Each task gets its own deep copy of the table, and odd-numbered pages get OffsetY
            // 200.
            Task.WaitAll(Enumerable.Range(0, 16).Select(n => Task.Run(() => GraphicsElementLocator.ExecuteRenderGraphicsElementAsync("Jtable", graphics[n], (JObject)table.DeepClone(), new PageEntity { OffsetY = n % 2 * 200 }))).ToArray());
            for (int n = 0; n < 16; n++)
            {
                // The Graphics is disposed before pixels are read, so all of its drawing has
                // landed in the bitmap.
                graphics[n].Dispose();
                // The table's first rows must be inked at 135 plus that page's offset.
                Assert.True(Ink(pages[n], 20, 135 + n % 2 * 200, 355, 40) > 300, "table on page " + n);
                // No ink may appear in the 290 rows from y 300 on even pages, or from y 0 on odd
                // pages. This shows that no page picked up another page's offset.
                Assert.Equal(0, Ink(pages[n], 0, n % 2 == 0 ? 300 : 0, 393, 290));
                pages[n].Dispose();
            }
        }

        [Fact]
        public void WaybillCodeWithHyphensIsPrintedWhole()
        {
            // The child code equals the parent code: the barcode carries the child code alone.
            var template = JObject.Parse("{'width':'100mm','height':'150mm','items':[{'type':'barcode','left':20,'top':55,'width':250,'height':60,'format':'CODE128','content':'子单号：@{wallBillCode}'}," +
                "{'type':'text','left':20,'top':20,'width':250,'height':30,'content':'母单号：@{parentWaybillCode}'}]}");
            var data = new JArray(new JObject { ["wallBillCode"] = "JD-001-2", ["parentWaybillCode"] = "JD-001-2" });
            var (reply, _) = AskAndCollectPdf(Telegram("PRE_View", new JObject { ["content"] = template.ToString() }, data: data), expectPdf: false);
            // The label text before the placeholder is not encoded. The barcode must decode to the
            // data value alone, with its hyphens kept.
            using (var image = FromBase64((string)reply["content"])) Assert.Equal("JD-001-2", Codes(image)[0]);
        }

        [Theory]
        [InlineData("<thead><tr><th>Item</th><th>Qty</th></tr></thead><tr><td>@{name}</td><td>@{qty}</td></tr>")]
        [InlineData("<thead><tr><th>Item</th><th>State</th></tr></thead><tbody><tr><td>@{name}</td><td>@{state}</td></tr></tbody>")]
        [InlineData("<tbody><tr><td>@{name}</td><td>@{qty}</td></tr></tbody><tfoot><tr><td>sum[@{qty}]</td><td>sum[@{qty}]</td></tr></tfoot>")]
        public void HtmlDataTableShowsItsThreeRows(string rows)
        {
            // Rows without a tbody; an enum field the rows lack; two sums in one footer row.
            var template = JObject.Parse("{'width':'100mm','height':'150mm','enumValues':{'goods[].state':{'1':'open'}},'items':[{'type':'html','left':20,'top':20,'width':300,'height':200}]}");
            // dataTableTemplate binds the body row to goods, so the row repeats once per goods
            // entry, two times here.
            template["items"][0]["content"] = "<table dataTableTemplate=\"{data:goods}\" border=\"1\">" + rows + "</table>";
            var (reply, _) = AskAndCollectPdf(Telegram("PRE_View", new JObject { ["content"] = template.ToString() }, data: new JArray(Record(1, 2))), expectPdf: false);
            Assert.Equal("true", (string)reply["success"]);
            // The third row (below a head row of 20 or a body row of 18 units, and one of 18) holds text.
            using (var image = FromBase64((string)reply["content"])) Assert.True(Ink(image, 23, 61, 140, 10) > 5);
        }

        // The preview (pages stacked) of a page with one html table, 300 wide at (20, 20).
        private static Bitmap PreviewHtmlTable(string table, string whiteSpace = "")
        {
            // whiteSpace is passed through as given. The html item is 500 high, so long tables run
            // onto further pages.
            var item = new JObject { ["type"] = "html", ["left"] = 20, ["top"] = 20, ["width"] = 300, ["height"] = 500, ["whiteSpace"] = whiteSpace, ["content"] = table };
            var template = new JObject { ["width"] = "100mm", ["height"] = "150mm", ["pageFilter"] = "1", ["items"] = new JArray(item) };
            var (reply, _) = AskAndCollectPdf(Telegram("PRE_View:multi", new JObject { ["content"] = template.ToString() }, data: new JArray(Record(1, 1))), expectPdf: false);
            return FromBase64((string)reply["content"]);
        }

        [Theory]
        // A number takes the cell's format: 5.000000000 reaches past x 35.
        [InlineData("<tr><td format='0.000000000'>5</td></tr>", "", 35, 24, 30, 10, true)]
        // A cell with hidden overflow leaves the next row's long text wrapping onto a line below y 58.
        [InlineData("<tr><td style='overflow:hidden'>a</td><td>b</td></tr><tr><td>Long text that wraps onto further lines of its cell, Long text that wraps onto further lines of its cell, and on.</td><td></td></tr>", "normal", 25, 58, 130, 8, true)]
        // A cell merged over the last two columns (240 wide) keeps to one line, so the table ends at 56.
        [InlineData("<tr><td style='width:10%'>1</td><td style='width:10%'>2</td><td style='width:40%'>3</td><td style='width:40%'>4</td></tr><tr><td>a</td><td>b</td><td colspan='2'>A merged cell whose text fits on one line</td></tr>", "normal", 15, 60, 320, 15, false)]
        // A nested table is as wide as its cell: no line crosses the empty second cell.
        [InlineData("<tr><td><table><tbody><tr><td>x</td></tr><tr><td>y</td></tr></tbody></table></td><td></td></tr>", "normal", 180, 33, 130, 10, false)]
        // A column 0.5in wide is 50 units: its right edge at 370.
        [InlineData("<tr><td style='width:40%'>a</td><td style='width:60%'>b</td><td style='width:0.5in'>c</td></tr>", "", 366, 22, 8, 14, true)]
        public void HtmlTableDrawsItsCells(string rows, string whiteSpace, int x, int y, int w, int h, bool ink)
        {
            using (var image = PreviewHtmlTable("<table><tbody>" + rows + "</tbody></table>", whiteSpace))
            {
                // x, y, w and h give the rectangle to count, and ink says whether more than 10
                // dark pixels are expected there.
                Assert.Equal(ink, Ink(image, x, y, w, h) > 10);
            }
        }

        [Fact]
        public void HtmlTableFooterThatDoesNotFitGoesToTheNextPage()
        {
            // A header of 20 and 30 rows of 18 end at 580, 5 above the page's table room; the footer follows.
            var rows = string.Concat(Enumerable.Range(1, 30).Select(i => $"<tr><td>Row {i}</td></tr>"));
            using (var image = PreviewHtmlTable($"<table><thead><tr><th>Item</th></tr></thead><tbody>{rows}</tbody><tfoot><tr><td>Total</td></tr></tfoot></table>"))
            {
                // The rows fill the first page and the footer is pushed onto a second page.
                Assert.Equal(2 * 590, image.Height);
                // The top 30 rows of the second page hold the footer's ink.
                Assert.True(Ink(image, 20, 590, 300, 30) > 10);
            }
        }

        [Fact]
        public void LengthsConvertToInchesAndPrintUnits()
        {
            foreach (var length in new[] { "25.4mm", "2.54cm", "203px", "1inch", "100" })
                Assert.Equal(1f, UnitTransform.StrDataTransToInch(length), 3);
            // A bare number is print units (hundredths of an inch), or the unit the caller names.
            Assert.Equal(1f, UnitTransform.StrDataTransToInch("25.4", "mm"), 3);
            // 100mm is 100 / 25.4 = 3.937 inches, which is 393.7 print units.
            Assert.Equal(393.7f, UnitTransform.StrDataTransToPrintUnit("100mm"), 1);
            // 100 design units give 39.37 print units, that is 0.3937 inch or 10mm, so one design
            // unit works out to a tenth of a millimetre.
            Assert.Equal(39.37f, UnitTransform.TransDesignUnitToPrintUnit("100"), 2);
            // An unknown suffix throws an ApplicationException instead of being read as a number.
            Assert.Throws<ApplicationException>(() => UnitTransform.StrDataTransToInch("5cmmm"));
            Assert.Throws<ApplicationException>(() => UnitTransform.StrDataTransToInch("5pt"));
        }

        [Fact]
        public void ErrorMessagesMapToTheUserTextAndReturnCode()
        {
            // Text after the colon is appended to the message of the code before it.
            var withDetail = ErrorMessageProcess.ErrorForPrintStatus("JDE0000002:orderType");
            Assert.Equal("[JDE0000002] orderType入参不能为空", withDetail.RspToUserMsg);
            Assert.Equal(PrintTypes.RETURN_ERROR_WRONGDATA, withDetail.ReturnErrorCode);

            var noDetail = ErrorMessageProcess.ErrorForPrintStatus("JDE0000200");
            Assert.Equal("[JDE0000200] 模板地址格式错误", noDetail.RspToUserMsg);
            Assert.Equal(PrintTypes.RETURN_TO_WRONGTEMPLATEURL, noDetail.ReturnErrorCode);

            Assert.Equal(PrintTypes.RETURN_TEMP_ERROR, ErrorMessageProcess.ErrorForPrintStatus("JDE0000700").ReturnErrorCode);

            // Text with no JDE code gets the JDEx000000 prefix, the OS error code, and 1002 as its
            // version 3 code.
            var unknown = ErrorMessageProcess.ErrorForPrintStatus("Object reference not set");
            Assert.Equal("[JDEx000000] Object reference not set", unknown.RspToUserMsg);
            Assert.Equal(PrintTypes.RETURN_ERROR_OSERROR, unknown.ReturnErrorCode);
            Assert.Equal("1002", unknown.ReturnErrorCodeV3);

            // ResponseMessageByCode maps a return code straight to its message text.
            Assert.Equal("数据解密失败", PrintTypes.ResponseMessageByCode(PrintTypes.RETURN_ERROR_DATADECRYPT));
        }
    }
}

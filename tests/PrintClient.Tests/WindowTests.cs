/*
 * Drives the print client's secondary windows through their real controls, from a test thread that
 * hands every control access to the shared program fixture's window thread. Each test opens a
 * window from the main menu, fills or clicks controls, and then checks the results. It checks the
 * window text, the dict table, the cache, files on disk, or replies from the program's socket. The
 * constructor snapshots the cache keys and dict rows, and tests register undo actions. Dispose
 * closes leftover windows, runs those actions newest first, and then writes back the snapshots.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.DataAccess;
using TELVOVIO.OpenCloudPrint.DataAccess.Entities;
using TELVOVIO.OpenCloudPrint.PrintClient.Print;
using TELVOVIO.OpenCloudPrint.PrintClient.UI;
using Xunit;

namespace PrintClient.Tests
{
    /// <summary>
    /// The windows the main window's menu opens (test tool, maker, picture viewer, settings,
    /// update), driven through their handlers on the window thread. The code's message boxes
    /// block that thread, so they are read and closed; dict rows and cache values go back after.
    /// </summary>
    [Collection("Program")]
    public class WindowTests : IDisposable
    {
        private const string Template = "http://127.0.0.1:9180/templates/sample.json";
        /// <summary>
        /// Encrypted once for the whole class, so every test sends the same print-data string and
        /// can compare it with the telegram the maker builds.
        /// </summary>
        private static readonly string Data = TestTools.EncryptPrintData("{\"orderNo\":\"SO-W8\",\"qrUrl\":\"https://example.com/o/SO-W8\",\"goods\":[{\"name\":\"Widget\",\"qty\":2}]}", "StubAesKey-16chr", "window-tests");
        /// <summary>
        /// Every cache key a test here may change; the constructor reads each one and Dispose adds
        /// it back with that value.
        /// </summary>
        private static readonly string[] CacheKeys = { "port", "queueSize", "log", "isUseCatch", "pausePrint", "autoStartup", "lang", "picData", "cacheStrategy" };
        private readonly ProgramFixture program;
        private readonly Dictionary<string, string> cache;
        /// <summary>
        /// Undo actions added by tests and SetDict; Dispose runs them last-added first.
        /// </summary>
        private readonly List<Action> restore = new List<Action>();
        /// <summary>
        /// Snapshot of the dict table at construction; Dispose updates each of these rows back.
        /// Rows that SetDict inserted are not in it and are removed by their own undo action
        /// instead.
        /// </summary>
        private readonly List<DictEntity> rows = new DictManager().GetList();

        public WindowTests(ProgramFixture program)
        {
            this.program = program;
            cache = CacheKeys.ToDictionary(k => k, CachUtile.GetValue);
        }

        public void Dispose()
        {
            // Runs on the window thread and keeps the main window open. The other windows close in
            // reverse of their order in Application.OpenForms, so a maker closes before the tool
            // that opened it.
            Do(() => Forms.Where(f => f != program.MainForm).Reverse().ToList().ForEach(f => f.Close()));
            // Reversed so that, if SetDict changes the same name twice, the first undo action runs
            // last and leaves the oldest value.
            restore.AsEnumerable().Reverse().ToList().ForEach(r => r());
            rows.ForEach(r => new DictManager().Update(r));
            foreach (var k in cache) CachUtile.Add(k.Key, k.Value);
        }

        [Fact]
        public void TestToolSendsADemoTelegramAndShowsTheReplyAndTheServiceStatus()
        {
            var tool = OpenTool();
            // Demo 1 fills the request box with a GET_Printers telegram, as the next assertion
            // checks.
            Do(() => Get<ComboBox>(tool, "ccbDemo").SelectedIndex = 1);
            Assert.Equal("GET_Printers", (string)JObject.Parse(Text(tool, "txtText"))["orderType"]);

            Click(tool, "btnPrint");
            // The reply text is polled until it holds code "6", because the answer arrives from
            // the socket after the click returns.
            Assert.True(program.WaitFor(() => Text(tool, "txtMsg").Contains("\"code\": \"6\"")));
            var printers = JObject.Parse(Text(tool, "txtMsg"))["detailinfo"]["printers"].Select(p => (string)p).ToList();
            // The reply must list the same printers in the same order as the local printer query.
            Assert.Equal(PrintNames.GetLocalPrinter(), printers);
        }

        [Fact]
        public void PreviewReplyOpensThePictureViewerWithThePageImage()
        {
            // Set before the tool opens; picData is in CacheKeys, so Dispose puts back the earlier
            // value.
            CachUtile.Add("picData", "base64");
            var tool = OpenTool();
            var telegram = new JObject
            {
                ["key"] = Guid.NewGuid().ToString(), ["orderType"] = "PRE_View:multi",
                ["parameters"] = new JObject { ["printName"] = "PDF", ["tempUrl"] = Template, ["printData"] = new JArray(Data) },
            };
            Do(() => Get<RichTextBox>(tool, "txtText").Text = telegram.ToString());
            ClickLater(tool, "btnPrint");
            Form viewer = null;
            // The viewer opens as a modal window from the handler, so the click was queued with
            // ClickLater and the test waits up to 60 seconds for the window to appear.
            Assert.True(program.WaitFor(() => (viewer = Forms.OfType<PictureViewerWin>().FirstOrDefault()) != null, 60));

            // The tool shows the image data cut to 50 characters; the viewer gets all of it.
            var shown = JObject.Parse(Text(tool, "txtMsg"));
            Assert.Equal("preview success", (string)shown["message"]);
            // Pins the length of the cut image string the tool displays; the full image is fetched
            // below to compare sizes.
            Assert.Equal(52, ((string)shown["detailinfo"]["imgdata"]).Length);
            // Copied on the window thread so the bitmap stays usable after the viewer and its
            // image are disposed.
            var image = program.OnWindow(() => new Bitmap(viewer.Controls.OfType<PictureBox>().Single().Image));
            // A fresh key makes the direct request a separate telegram from the one the tool
            // already sent.
            telegram["key"] = Guid.NewGuid().ToString();
            var direct = Telegrams.AskByKey(Telegrams.Fleck, telegram);
            // The viewer's image must have the same size as the image decoded from the full base64
            // data of a direct reply.
            Assert.Equal(new Bitmap(new MemoryStream(Convert.FromBase64String((string)direct["detailinfo"]["imgdata"]))).Size, image.Size);
            Assert.True(image.Height > image.Width);
            var dark = 0;
            // Every third pixel in each direction is sampled; a 300×600 page gives 100×200 =
            // 20,000 samples, and more than 500 of them must be darker than half brightness for
            // the page to count as drawn.
            for (var y = 0; y < image.Height; y += 3)
                for (var x = 0; x < image.Width; x += 3)
                    if (image.GetPixel(x, y).GetBrightness() < 0.5f) dark++;
            Assert.True(dark > 500, dark + " dark pixels");
        }

        [Fact]
        public void MakerBuildsTheTelegramFromItsFieldsAndTheToolPrintsIt()
        {
            var tool = OpenTool();
            var maker = OpenMaker(tool);
            // The print data is quoted so the field holds a JSON string; the custom data is a JSON
            // object.
            FillMaker(maker, "PDF", "\"" + Data + "\"", "{\"note\":\"t8\"}");
            ClickLater(maker, "btnCreateTelegram");
            // A valid telegram hides the maker, so the test waits for that before reading the
            // tool.
            Assert.True(program.WaitFor(() => !maker.Visible));

            var telegram = JObject.Parse(Text(tool, "txtText"));
            Assert.Equal("Print", (string)telegram["orderType"]);
            Assert.Equal("PDF", (string)telegram["parameters"]["printName"]);
            Assert.Equal(Template, (string)telegram["parameters"]["tempUrl"]);
            // The maker wraps the single print-data string and the custom object each in a
            // one-element array.
            Assert.Equal(Data, (string)telegram["parameters"]["printData"][0]);
            Assert.Equal("t8", (string)telegram["parameters"]["customData"][0]["note"]);

            // PDF files are listed before printing, so success means a new, non-empty PDF appears
            // within 60 seconds.
            var pdfs = TestTools.PdfFiles();
            Click(tool, "btnPrint");
            Assert.True(program.WaitFor(() => Text(tool, "txtMsg").Contains("print success all"), 60));
            Assert.True(program.WaitFor(() => TestTools.PdfFiles().Except(pdfs).Any(f => new FileInfo(f).Length > 0), 60));
        }

        [Fact]
        public void MissingOrBadInputGivesTheCodesMessages()
        {
            var tool = OpenTool();
            var maker = OpenMaker(tool);
            // A null printer leaves no printer selected, which gives the first message below.
            FillMaker(maker, null, "\"x\"", "");
            ClickLater(maker, "btnCreateTelegram");
            // Each bad field has its own message prefix, and each is read from a message box that
            // is then closed.
            Assert.StartsWith("输入非法数据:", TakeMessageBox());
            FillMaker(maker, "PDF", "{bad", "");
            ClickLater(maker, "btnCreateTelegram");
            Assert.StartsWith("输入非法数据:标准数据解析错误", TakeMessageBox());
            FillMaker(maker, "PDF", "\"x\"", "{bad");
            ClickLater(maker, "btnCreateTelegram");
            Assert.StartsWith("输入非法数据:用户自定义数据解析错误", TakeMessageBox());
            // After every refusal the maker stays open and the tool's telegram box stays empty.
            Assert.True(program.OnWindow(() => maker.Visible));
            Assert.Equal("", Text(tool, "txtText"));
            Do(() => maker.Close());

            // A preview reply without an image: the demo's static data can't be decrypted here.
            Do(() => Get<ComboBox>(tool, "ccbDemo").SelectedIndex = 2);
            ClickLater(tool, "btnPrint");
            // Up to 60 seconds, since the message comes only after the program answers.
            Assert.Equal("图片数据错误", TakeMessageBox(60));
            Assert.Equal("false", (string)JObject.Parse(Text(tool, "txtMsg"))["success"]);
        }

        [Fact]
        public void SettingsSaveTheQueueSizeInTheDictAndTheCache()
        {
            // The port stays as it is: a changed one restarts the program.
            var settings = OpenFromMenu("Settings");
            // Reads the current value of 500 from the dict and cache before changing it.
            Assert.Equal(500, program.OnWindow(() => Get<NumericUpDown>(settings, "numericUpDownQueueSize").Value));
            Do(() => Get<NumericUpDown>(settings, "numericUpDownQueueSize").Value = 321);
            Click(settings, "buttonConfirmSettings");

            // A successful save disposes the settings window, as the assertion requires.
            Assert.True(settings.IsDisposed);
            Assert.Equal("321", DictValue("queueSize"));
            Assert.Equal("321", CachUtile.GetValue("queueSize"));
            // The port is saved unchanged, so the dict and the cache still agree on it.
            Assert.Equal(CachUtile.GetValue("port"), DictValue("port"));
        }

        [Fact]
        public void SettingsSaveTheChosenCacheStrategy()
        {
            // Starts from RealTime so that choosing LocalOnly is a real change; the earlier row
            // value comes back at Dispose.
            SetDict("cacheStrategy", "RealTime");
            var settings = OpenFromMenu("Settings");
            Do(() => Get<RadioButton>(settings, "radioButtonCacheStrategyLocalOnly").Checked = true);
            Click(settings, "buttonConfirmSettings");
            Assert.Equal("LocalOnly", DictValue("cacheStrategy"));
            Assert.Equal("LocalOnly", CachUtile.GetValue("cacheStrategy"));
        }

        [Fact]
        public void PortContaining9114IsRefusedWithItsMessage()
        {
            // Both an exact 9114 and a port that merely contains it are refused.
            foreach (var port in new[] { "9114", "19114" })
            {
                var settings = OpenFromMenu("Settings");
                Do(() => Get<TextBox>(settings, "textPort").Text = port);
                Click(settings, "buttonConfirmSettings");
                // The resource text is read on the window thread, so it uses the same UI culture
                // as the label.
                Assert.Equal(program.OnWindow(() => Resource("Port9114Used")), Text(settings, "labelStatus"));
                Assert.True(settings.Visible);
                // A refused port changes neither the dict nor the cache, and the window stays
                // open.
                Assert.Equal("9113", DictValue("port"));
                Assert.Equal("9113", CachUtile.GetValue("port"));
                Do(() => settings.Close());
            }
        }

        [Fact]
        public void AutoStartOnAndOffWritesTheDictAndTheAutostartEntry()
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "autostart");
            var entry = Path.Combine(dir, Path.GetFileNameWithoutExtension(Application.ExecutablePath) + ".desktop");
            var dirExisted = Directory.Exists(dir);
            // Any existing entry's text is kept so the undo action can write it back; otherwise a
            // created entry is deleted.
            var old = File.Exists(entry) ? File.ReadAllText(entry) : null;
            restore.Add(() =>
            {
                if (old != null) File.WriteAllText(entry, old);
                else if (File.Exists(entry)) File.Delete(entry);
                // The directory is removed only if this test created it.
                if (!dirExisted && Directory.Exists(dir)) Directory.Delete(dir);
            });
            // The shipped "false" already turns it off as the window loads.
            var settings = OpenFromMenu("Settings");
            var box = Get<CheckBox>(settings, "checkBoxAutoStartup");

            Do(() => box.Checked = true);
            // The status label is polled because the change handler writes the entry and the dict
            // before it reports success.
            Assert.True(program.WaitFor(() => Get<Label>(settings, "labelStatus").Text.StartsWith(Resource("SetAutoStartSuccess"))));
            Assert.Equal("true", DictValue("autoStartup"));
            // The entry launches the program's own executable through mono.
            Assert.Contains("Exec=env MONO_IOMAP=all mono \"" + Application.ExecutablePath + "\"", File.ReadAllText(entry));

            Do(() => box.Checked = false);
            Assert.True(program.WaitFor(() => Get<Label>(settings, "labelStatus").Text.StartsWith(Resource("CancelAutoStartSuccess"))));
            Assert.Equal("false", DictValue("autoStartup"));
            // Turning it off deletes the entry file.
            Assert.False(File.Exists(entry));
        }

        [Fact]
        public void UpdateWindowShowsTheServersNotesAndDownloadsTheInstaller()
        {
            var dir = Path.Combine(Application.StartupPath, "update");
            // The file name comes from the configured version with dots turned into dashes, so
            // "1.2.3" gives "update1-2-3.exe".
            var installer = Path.Combine(dir, "update" + System.Configuration.ConfigurationManager.AppSettings["Version"].Replace('.', '-') + ".exe");
            var dirExisted = Directory.Exists(dir);
            restore.Add(() =>
            {
                // If the test created the update folder, the whole folder goes; otherwise only the
                // downloaded installer.
                if (!dirExisted && Directory.Exists(dir)) Directory.Delete(dir, true);
                else if (File.Exists(installer)) File.Delete(installer);
            });
            var web = new WebClient();

            var update = OpenFromMenu("Update");
            // The notes box must show the server's update text exactly.
            Assert.Equal(web.DownloadString("http://127.0.0.1:9180/update/update.txt"), Text(update, "textBoxInfo"));
            Click(update, "buttonUpdate");
            // Once downloaded the window runs the installer (this one is no program) and closes.
            Assert.True(program.WaitFor(() => update.IsDisposed, 30));
            // The saved installer must match the server's bytes exactly.
            Assert.Equal(web.DownloadData("http://127.0.0.1:9180/update/setup.exe"), File.ReadAllBytes(installer));
        }

        [Fact]
        public void WindowsShowTheLanguageOfTheLangSetting()
        {
            var seen = new List<string>();
            foreach (var lang in new[] { "en", "zh-CN" })
            {
                // The settings window loads the dict table into the cache, so both hold it.
                SetDict("lang", lang);
                CachUtile.Add("lang", lang);
                // One call, as one user session: the language a window sets holds for its messages.
                seen.Add(program.OnWindow(() =>
                {
                    var culture = Thread.CurrentThread.CurrentUICulture;
                    var settings = MenuItem("Settings");
                    // 9114 is always refused, so the status label shows a language-dependent
                    // message without changing the port.
                    Get<TextBox>(settings, "textPort").Text = "9114";
                    Get<Button>(settings, "buttonConfirmSettings").PerformClick();
                    var texts = string.Join("|", settings.Text, Get<Button>(settings, "buttonConfirmSettings").Text, Get<Label>(settings, "labelStatus").Text);
                    settings.Close();
                    Thread.CurrentThread.CurrentUICulture = culture;
                    return texts;
                }));
            }
            // Window title, button text and refused-port message, joined with "|", first in
            // English and then in Chinese.
            Assert.Equal("Settings|OK|Port 9114 is in use, choose another port", seen[0]);
            Assert.Equal("设置|确定|端口9114已被占用，请使用其他端口", seen[1]);
        }

        /// <summary>
        /// Returns the telegram test tool only after it reports the socket service as open.
        /// </summary>
        private Form OpenTool()
        {
            // The tool connects once, as it opens: the program's socket must be listening by then.
            for (var until = DateTime.Now.AddSeconds(30); ; Thread.Sleep(200))
            {
                // Uses the cached port, or 9113 when it is null. Refused connections are retried
                // every 200 ms until 30 seconds pass, and after that the SocketException is
                // thrown.
                try { using (new TcpClient("127.0.0.1", int.Parse(CachUtile.GetValue("port") ?? "9113"))) break; }
                catch (SocketException) when (DateTime.Now < until) { }
            }
            var tool = OpenFromMenu("Telegram test tool");
            // Clicks the status button again on each poll until the status text reads open.
            Assert.True(program.WaitFor(() =>
            {
                Get<Button>(tool, "btnServiceStatus").PerformClick();
                return Get<TextBox>(tool, "txtMsg").Text == "websocket service status:【Open】";
            }));
            return tool;
        }

        private Form OpenMaker(Form tool)
        {
            ClickLater(tool, "btnCreateTelegram");
            Form maker = null;
            // The maker is modal, so it is found among open forms by its type after a queued
            // click.
            Assert.True(program.WaitFor(() => (maker = Forms.OfType<CreateTelegramWin>().FirstOrDefault()) != null));
            return maker;
        }

        private void FillMaker(Form maker, string printer, string printData, string customData)
        {
            Do(() =>
            {
                var printers = Get<ComboBox>(maker, "cbbPriners");
                // A printer name not in the list also gives -1, the same as passing null.
                printers.SelectedIndex = printer == null ? -1 : printers.Items.IndexOf(printer);
                Get<TextBox>(maker, "txtStandardTemplateURL").Text = Template;
                Get<TextBox>(maker, "txtPrintData").Text = printData;
                Get<TextBox>(maker, "txtCustmonData").Text = customData;
            });
        }

        // Print data as a web page gets it: AES (ECB, PKCS7) under the key of the secret service's
        // stand-in (stubs/remote_server/data/secret.json), then "." and the token that names it.
        private Form MenuItem(string text)
        {
            // Must run on the window thread. Exactly one form must be new after the click, or
            // Single throws.
            var before = Forms.ToList();
            program.MainForm.Menu.Items.Cast<ToolStripItem>().Single(i => i.Text == text).PerformClick();
            return Forms.Except(before).Single();
        }

        private static IEnumerable<Form> Forms => Application.OpenForms.Cast<Form>();

        /// <summary>
        /// Returns 0 only because OnWindow takes a function with a result.
        /// </summary>
        private void Do(Action action) => program.OnWindow(() => { action(); return 0; });

        private Form OpenFromMenu(string text) => program.OnWindow(() => MenuItem(text));

        /// <summary>
        /// Searches all nested controls; exactly one control with the name must exist.
        /// </summary>
        private static T Get<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        private string Text(Form form, string name) => program.OnWindow(() => Get<Control>(form, name).Text);

        private void Click(Form form, string name) => Do(() => Get<Button>(form, name).PerformClick());

        // Clicks without waiting, for handlers that open a modal window.
        private void ClickLater(Form form, string name) => program.MainForm.BeginInvoke(new Action(() => Get<Button>(form, name).PerformClick()));

        // The text of the code's message box (Mono's MessageBoxForm), closed once read.
        private string TakeMessageBox(int seconds = 20)
        {
            Form box = null;
            // Matched by type name. The text is read from the box's private msgbox_text field by
            // reflection, then the box is closed so the blocked handler can continue.
            Assert.True(program.WaitFor(() => (box = Forms.FirstOrDefault(f => f.GetType().Name == "MessageBoxForm")) != null, seconds));
            return program.OnWindow(() =>
            {
                var text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.Close();
                return text;
            });
        }

        private static string Resource(string name) =>
            new ResourceManager(typeof(Settings).Assembly.GetType("TELVOVIO.OpenCloudPrint.PrintClient.Properties.Resources")).GetString(name);

        /// <summary>
        /// Exactly one dict row must have the name, or Single throws.
        /// </summary>
        private static string DictValue(string name) => new DictManager().GetList(x => x.name == name).Single().value;

        // Gives the dict table a row that a new data file lacks; it goes back as it was.
        private void SetDict(string name, string value)
        {
            var dict = new DictManager();
            var row = dict.GetList(x => x.name == name).SingleOrDefault();
            var old = row?.value;
            // A missing row is inserted and its undo action deletes it; an existing row gets its
            // old value back.
            if (row == null) dict.Insert(new DictEntity(name, value, "WindowTests"));
            else { row.value = value; dict.Update(row); }
            restore.Add(() =>
            {
                if (row == null) dict.Delete(x => x.name == name);
                else { row.value = old; dict.Update(row); }
            });
        }
    }
}

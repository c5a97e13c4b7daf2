/*
 * Drives the running print client through its socket links and checks each reply against the
 * system the reply reports on: CUPS through lpstat and lpoptions, the dictionary table through
 * DictManager, the cache through CachUtile, and the app settings. Each query carries a fresh key
 * or requestId, and Telegrams waits for a reply that contains it, so replies meant for other
 * senders on the same link are passed over. Tests that change the CUPS default or the disableWSS
 * row put the old state back in a finally block. This matters because the classes in the Program
 * collection run one after another against the same program.
 */
using System;
using System.Configuration;
using System.Linq;
using Autofac;
using Newtonsoft.Json.Linq;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.DataAccess;
using TELVOVIO.OpenCloudPrint.DataAccess.Entities;
using TELVOVIO.OpenCloudPrint.FluentScheduler;
using TELVOVIO.OpenCloudPrint.Interfaces.WebSocket;
using TELVOVIO.OpenCloudPrint.IOC;
using TELVOVIO.OpenCloudPrint.PrintClient;
using TELVOVIO.OpenCloudPrint.PrintClient.Print;
using WebSocketSharp;
using Xunit;

namespace PrintClient.Tests
{
    /// <summary>
    /// The socket links (Fleck on 9113, wss on 9114, ws on 9115) and the query orders they carry:
    /// GET_*/SET_DefaultPrinter, version 3 commands, JWMS telegrams and the error replies.
    /// </summary>
    [Collection("Program")]
    public class LinkTests
    {
        /// <summary>
        /// The fixture is not kept. The tests here reach the program only over its sockets and
        /// through the shared data stores.
        /// </summary>
        public LinkTests(ProgramFixture program)
        {
        }

        /// <summary>
        /// Gives 32 lowercase hex digits with no hyphens, so each call yields a distinct key that
        /// can be matched as a plain substring of a reply.
        /// </summary>
        private static string NewKey() => Guid.NewGuid().ToString("N");

        /// <summary>
        /// Sends raw text and returns the first reply containing mark, parsed as JSON, or null if
        /// none came within the given seconds. The mark must be a string that belongs to the wanted
        /// reply alone, such as its key or requestId.
        /// </summary>
        private static JObject Ask(string url, string text, string mark, int seconds = 30)
        {
            var reply = Telegrams.Ask(url, text, r => r.Contains(mark), seconds);
            return reply == null ? null : JObject.Parse(reply);
        }

        /// <summary>
        /// Builds the query form {orderType, key, parameters.printName}. When printName is null,
        /// parameters is left out altogether; an empty string is still sent, and the empty-name
        /// test depends on that.
        /// </summary>
        private static JObject Order(string orderType, string key, string printName = null)
        {
            var telegram = new JObject { ["orderType"] = orderType, ["key"] = key };
            if (printName != null) telegram["parameters"] = new JObject { ["printName"] = printName };
            return telegram;
        }

        /// <summary>
        /// Version 3 telegrams carry no key, so the reply is matched by its requestId, which the
        /// reply echoes back.
        /// </summary>
        private static JObject V3(string cmd, string requestId)
        {
            return Ask(Telegrams.Fleck, new JObject { ["version"] = "3", ["cmd"] = cmd, ["requestId"] = requestId }.ToString(), requestId);
        }

        /// <summary>The CUPS default destination, as lpstat reports it.</summary>
        private static string CupsDefault() => TestTools.Run("lpstat", "-d").Split(':').Last().Trim();

        /// <summary>
        /// These replies carry code and success as strings, so both are compared as strings, for
        /// example "true" rather than a boolean.
        /// </summary>
        private static void AssertReply(JObject reply, string key, string code, string success)
        {
            Assert.NotNull(reply);
            Assert.Equal(key, (string)reply["key"]);
            Assert.Equal(code, (string)reply["code"]);
            Assert.Equal(success, (string)reply["success"]);
        }

        /// <summary>
        /// lpstat -e prints one destination per line. Trimming, sorting and joining turns that
        /// output into a list that can be compared with the client's list whatever its order.
        /// </summary>
        private static string CupsPrinters() => string.Join(",", TestTools.Run("lpstat", "-e").Trim().Split('\n').Select(p => p.Trim()).OrderBy(p => p));

        [Fact]
        public void QueryOrdersGetTheControllersReplies()
        {
            var key = NewKey();
            var printers = Telegrams.AskByKey(Telegrams.Fleck, Order("GET_Printers", key));
            AssertReply(printers, key, "6", "true");
            var names = ((string)printers["content"]).Split(',');
            // GET_Printers puts the default printer first, then the rest. So the first name is
            // checked against PrintNames.DefaultPrinter, and the sorted whole against CUPS.
            Assert.Equal(PrintNames.DefaultPrinter, names[0]);
            Assert.Equal(CupsPrinters(), string.Join(",", names.OrderBy(p => p)));
            // detailinfo.printers repeats content as an array, in the same order.
            Assert.Equal(names, printers["detailinfo"]["printers"].ToObject<string[]>());

            key = NewKey();
            var version = Telegrams.AskByKey(Telegrams.Fleck, Order("GET_Version", key));
            AssertReply(version, key, "10005", "true");
            Assert.Equal(ConfigurationManager.AppSettings["Version"], (string)version["content"]);

            key = NewKey();
            var uuid = Telegrams.AskByKey(Telegrams.Fleck, Order("GET_UUID", key));
            AssertReply(uuid, key, "3", "true");
            Assert.Matches("^[0-9a-f]{32}$", (string)uuid["content"]);
            // Single() fails if the dictionary has no UUID row or more than one. The replied UUID
            // must equal the one stored row.
            Assert.Equal((string)uuid["content"], new DictManager().GetList(x => x.name == "UUID").Single().value);

            // WMI (System.Management) does not work under Mono: the controller's failure reply.
            key = NewKey();
            var serial = Telegrams.AskByKey(Telegrams.Fleck, Order("GET_CPUSerialNum", key));
            AssertReply(serial, key, "10006", "false");
            Assert.Equal("获取CPU序列号失败", (string)serial["message"]);
            // On failure content is an empty string, not null.
            Assert.Equal("", (string)serial["content"]);
        }

        [Fact]
        public void SetDefaultPrinterChangesTheCupsDefault()
        {
            // The finally puts PDF back as the CUPS default, which the other tests expect, even
            // when an assertion fails midway.
            try
            {
                var key = NewKey();
                var reply = Telegrams.AskByKey(Telegrams.Fleck, Order("SET_DefaultPrinter", key, "PDF2"));
                AssertReply(reply, key, "10004", "true");
                // The reply alone is not enough: the CUPS default and the client's own
                // DefaultPrinter are both checked, and then GET_Printers must list PDF2 first.
                Assert.Equal("PDF2", CupsDefault());
                Assert.Equal("PDF2", PrintNames.DefaultPrinter);
                key = NewKey();
                var printers = Telegrams.AskByKey(Telegrams.Fleck, Order("GET_Printers", key));
                Assert.Equal("PDF2", ((string)printers["content"]).Split(',')[0]);
            }
            finally
            {
                TestTools.Run("lpoptions", "-d PDF");
            }
        }

        [Fact]
        public void SetDefaultPrinterWithoutOrWithAnUnknownNameFails()
        {
            var key = NewKey();
            // An empty printName is sent rather than omitted, and it gets a different message from
            // the unknown-name case below.
            var reply = Telegrams.AskByKey(Telegrams.Fleck, Order("SET_DefaultPrinter", key, ""));
            AssertReply(reply, key, "10004", "false");
            Assert.Equal("指定打印机为空", (string)reply["message"]);

            key = NewKey();
            reply = Telegrams.AskByKey(Telegrams.Fleck, Order("SET_DefaultPrinter", key, "NoSuchPrinter"));
            AssertReply(reply, key, "10004", "false");
            Assert.Equal("设置为默认打印机失败！", (string)reply["message"]);
            // A failed set leaves the CUPS default at PDF.
            Assert.Equal("PDF", CupsDefault());
        }

        [Fact]
        public void Version3QueriesGetPrintResultEntities()
        {
            var id = NewKey();
            var printers = V3("GET_Printers", id);
            // Version 3 replies use 1000 for success and 1002 for failure. They echo cmd in lower
            // case, as get_printers here shows for a GET_Printers request.
            Assert.Equal("1000", (string)printers["code"]);
            Assert.Equal("get_printers", (string)printers["cmd"]);
            Assert.Equal(id, (string)printers["requestId"]);
            // detail.printers follows the order of PrintNames.GetLocalPrinter, with no sorting.
            Assert.Equal(string.Join(",", PrintNames.GetLocalPrinter()), string.Join(",", printers["detail"]["printers"].ToObject<string[]>()));

            var version = V3("get_version", NewKey());
            Assert.Equal("1000", (string)version["code"]);
            Assert.Equal(ConfigurationManager.AppSettings["Version"], (string)version["detail"]["version"]);

            var uuid = V3("get_uuid", NewKey());
            Assert.Equal("1000", (string)uuid["code"]);
            Assert.Equal(new DictManager().GetList(x => x.name == "UUID").Single().value, (string)uuid["detail"]["uuid"]);

            // Mono has no WMI: the failed read answers the failure code with the controller's message.
            var serial = V3("get_cpuserialnum", NewKey());
            Assert.Equal("1002", (string)serial["code"]);
            Assert.Equal("获取CPU序列号失败", (string)serial["message"]);
        }

        [Fact]
        public void Version3UnknownCmdAndMissingRequestIdGetErrorReplies()
        {
            var id = NewKey();
            var unknown = V3("no_such_cmd", id);
            Assert.Equal("1002", (string)unknown["code"]);
            // An unknown cmd is still echoed back in cmd.
            Assert.Equal("no_such_cmd", (string)unknown["cmd"]);
            Assert.Equal("请求不受支持或文档数量超出上限", (string)unknown["message"]);

            // Without a requestId there is nothing to match the reply by, so the cmd is made
            // unique with a key and used as the mark. The reply then carries no requestId at all.
            var cmd = "get_version_" + NewKey();
            var missing = Ask(Telegrams.Fleck, new JObject { ["version"] = "3", ["cmd"] = cmd }.ToString(), cmd);
            Assert.Equal("1002", (string)missing["code"]);
            Assert.Equal("requestId入参不能为空", (string)missing["message"]);
            Assert.Null(missing["requestId"]);
        }

        [Fact]
        public void JwmsTelegramsAreConvertedToTheirOrders()
        {
            // Builds a telegram with a numeric printType and merges any extra fields at the top
            // level, not under parameters. The cases below show how each type answers: 6 as
            // GET_Printers, 7 as SET_DefaultPrinter, 8 as GET_CPUSerialNum, 5 as a multi-page
            // preview with code 9, and 9 as GET_Version.
            Func<int, string, JObject, JObject> jwms = (printType, key, extra) =>
            {
                var telegram = new JObject { ["sys"] = "JWMS", ["printType"] = printType, ["key"] = key };
                if (extra != null) telegram.Merge(extra);
                return Telegrams.AskByKey(Telegrams.Fleck, telegram);
            };
            // printType 7 moves the CUPS default, so the finally resets it to PDF.
            try
            {
                var key = NewKey();
                var printers = jwms(6, key, null);
                AssertReply(printers, key, "6", "true");
                Assert.Equal(string.Join(",", PrintNames.GetLocalPrinter()), (string)printers["content"]);

                key = NewKey();
                AssertReply(jwms(7, key, new JObject { ["printName"] = "PDF2" }), key, "10004", "true");
                Assert.Equal("PDF2", CupsDefault());

                key = NewKey();
                AssertReply(jwms(8, key, null), key, "10006", "false");

                // printType 5 without tempUrl previews pages that are already merged (version 7).
                key = NewKey();
                // The page is given inline with its items and sizes, so this case needs no
                // template source.
                var text = new JObject { ["type"] = "text", ["left"] = 20, ["top"] = 20, ["width"] = 300, ["height"] = 30, ["content"] = "Say &quot;hi&quot;" };
                var page = new JObject { ["width"] = "100mm", ["height"] = "30mm", ["items"] = new JArray(text) };
                AssertReply(jwms(5, key, new JObject { ["printName"] = "PDF", ["printData"] = new JArray(page) }), key, "9", "true");

                key = NewKey();
                var version = jwms(9, key, null);
                AssertReply(version, key, "10005", "true");
                Assert.Equal(ConfigurationManager.AppSettings["Version"], (string)version["content"]);
            }
            finally
            {
                TestTools.Run("lpoptions", "-d PDF");
            }
        }

        [Fact]
        public void BadTelegramsGetTheirErrorReplies()
        {
            // Empty and "undefined": answered at once by the Fleck service.
            foreach (var text in new[] { "", "undefined" })
            {
                // These replies carry an empty key and echo the received text in content. With no
                // key to match, the error text serves as the mark.
                var reply = Ask(Telegrams.Fleck, text, "request telegram is null");
                AssertReply(reply, "", "503", "false");
                Assert.Equal(text, (string)reply["content"]);
            }

            // Not JSON: the Fleck service's parse fails and its catch answers.
            var broken = "{\"orderType\":\"GET_Version\",\"key\":";
            var error = Ask(Telegrams.Fleck, broken, "Request data error");
            AssertReply(error, "", "503", "false");
            Assert.Equal(broken, (string)error["content"]);

            // No orderType (and not the 2.0 form): the print queue's error reply, and the job
            // note marks the key as failed in the job table.
            var key = NewKey();
            var noOrder = Telegrams.AskByKey(Telegrams.Fleck, new JObject { ["key"] = key });
            AssertReply(noOrder, key, "2", "false");
            Assert.Contains("orderType入参不能为空", (string)noOrder["message"]);
            // The job table is written apart from the reply, so it is polled until the key has a
            // row with status 3, the failed status.
            Assert.True(TestTools.Until(() => new PrintJobManager().GetList(x => x.job_id == key).Any(j => j.status == 3)));
        }

        [Fact]
        public void SecureLinkRepliesOnlyWhenDisableWssIsOne()
        {
            // The disableWSS rows and the cached value are saved first, so the finally can restore
            // both.
            var dict = new DictManager();
            var rows = dict.GetList(x => x.name == "disableWSS");
            var cached = CachUtile.GetValue("disableWSS");
            // Removes the setting from both the table and the cache. With neither present, the
            // secure link answers nothing, as the two null checks below show.
            Action clear = () => { dict.Delete(x => x.name == "disableWSS"); CachUtile.Delete("disableWSS"); };
            try
            {
                clear();
                var key = NewKey();
                // A short 5-second wait: null here means no reply arrived in that time.
                Assert.Null(Telegrams.AskByKey(Telegrams.Secure, Order("GET_Version", key), 5));
                Func<string, JObject> preview = k => new JObject { ["orderType"] = "PRE_View", ["key"] = k, ["dataType"] = "app", ["parameters"] = new JObject {
                    ["printName"] = "PDF", ["tempUrl"] = TestTools.Stand + "/templates/sample.json", ["printData"] = JArray.Parse("[{orderNo:'SO-1',qrUrl:'https://example.com/o/1',goods:[]}]") } };
                Assert.Null(Telegrams.AskByKey(Telegrams.Secure, preview(NewKey()), 10));

                dict.Insert(new DictEntity("disableWSS", "1", "LinkTests"));
                // A new row reaches the cache only when the refresh job runs, so the job is run
                // directly.
                new RefreshCacheScheduler().Execute();
                key = NewKey();
                var reply = Telegrams.AskByKey(Telegrams.Secure, Order("GET_Version", key));
                AssertReply(reply, key, "10005", "true");
                Assert.Equal(ConfigurationManager.AppSettings["Version"], (string)reply["content"]);
                key = NewKey();
                // On this link PRE_View answers with code 8, as it does elsewhere.
                AssertReply(Telegrams.AskByKey(Telegrams.Secure, preview(key)), key, "8", "true");

                var id = NewKey();
                var v3 = Ask(Telegrams.Secure, new JObject { ["version"] = "3", ["cmd"] = "get_version", ["requestId"] = id }.ToString(), id);
                Assert.Equal("1000", (string)v3["code"]);
            }
            finally
            {
                clear();
                // Rows are re-inserted from the copy taken before the test. A cached value that
                // was null is not re-added.
                foreach (var row in rows) dict.Insert(new DictEntity(row.name, row.value, row.note));
                if (cached != null) CachUtile.Add("disableWSS", cached);
            }
        }

        [Fact]
        public void InsecureLinkQueuesTheTelegramWithoutReply()
        {
            try
            {
                var telegram = Order("SET_DefaultPrinter", NewKey(), "PDF2").ToString();
                // On the insecure link no reply comes within 5 seconds. The only sign that the
                // telegram ran is the CUPS default changing, which is polled.
                Assert.Null(Telegrams.Ask(Telegrams.InSecure, telegram, null, 5));
                Assert.True(TestTools.Until(() => CupsDefault() == "PDF2"));
            }
            finally
            {
                TestTools.Run("lpoptions", "-d PDF");
            }
        }

        [Fact]
        public void StartActionRunsOnceAndNotForEachConnection()
        {
            // The cached port is set to 9117 only while the service is constructed and is put back
            // at once, so the extra service gets its own port.
            var port = CachUtile.GetValue("port");
            CachUtile.Add("port", "9117");
            FleckWebSocketService fleck;
            try { fleck = new FleckWebSocketService(); }
            finally { CachUtile.Add("port", port); }
            var runs = 0;
            // The start action counts its runs. After two connections the count must still be 1.
            fleck.StartAsync(() => runs++).Wait();
            try
            {
                for (var i = 0; i < 2; i++)
                    using (var socket = new WebSocket("ws://127.0.0.1:9117")) socket.Connect();
                Assert.Equal(1, runs);
            }
            finally
            {
                // Stopping frees the port even when the assertion fails.
                fleck.StopAsync(null).Wait();
            }
        }

        [Fact]
        public void ClosedConnectionLeavesTheFleckConnections()
        {
            // The shared service is resolved from the container and cast to reach its connection
            // dictionary.
            var fleck = (FleckWebSocketService)FleckContainer.Container.Resolve<IFleckWebSocketService>();
            // Keys already present are set aside, so the id left over after connecting belongs to
            // this socket.
            var before = fleck.WebSocketConnDict.Keys.ToList();
            string id = null;
            using (var socket = new WebSocket(Telegrams.Fleck))
            {
                socket.Connect();
                // The connection is registered asynchronously, hence the polling. The lambda
                // stores the new id as a side effect.
                Assert.True(TestTools.Until(() => (id = fleck.WebSocketConnDict.Keys.Except(before).FirstOrDefault()) != null));
                socket.Close();
            }
            // Once closed, the connection's id must drop out of the dictionary.
            Assert.True(TestTools.Until(() => !fleck.WebSocketConnDict.ContainsKey(id)));
        }
    }
}

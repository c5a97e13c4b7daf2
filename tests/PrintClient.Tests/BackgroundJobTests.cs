/*
 * Drives the jobs the running program schedules (heartbeat, template cache, settings cache, Quartz
 * server and dashboard) by calling each one directly, then checks what the server at
 * TestTools.Stand recorded, which files appeared and what CachUtile holds. Heartbeat tests POST a
 * canned answer to /_heartbeat, note the highest recorded seq, run the job and look only at
 * records with a greater seq, so earlier traffic is ignored. Dispose sends DELETE /_heartbeat
 * after every test. Tests share the program's process-wide cache through the "Program" collection,
 * so those that change a cache value put it back.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Quartz;
using Quartz.Impl;
using TELVOVIO.OpenCloudPrint.Common;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.DataAccess;
using TELVOVIO.OpenCloudPrint.DataAccess.Entities;
using TELVOVIO.OpenCloudPrint.FluentScheduler;
using TELVOVIO.OpenCloudPrint.QuartzNet;
using Xunit;
using IJob = FluentScheduler.IJob;

namespace PrintClient.Tests
{
    /// <summary>
    /// The background jobs the start runs, against the remote services' stand-in on 9180.
    /// </summary>
    [Collection("Program")]
    public class BackgroundJobTests : IDisposable
    {
        /// <summary>
        /// The tests treat the base directory as the program's folder: the Log, Update and
        /// Resources paths are built under it.
        /// </summary>
        private static readonly string Home = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Climbs two folders above the base directory to the server's data folder, whose files are
        /// the expected bytes for the installer and template checks.
        /// </summary>
        private static readonly string Data = Path.Combine(Home, "..", "..", "stubs", "remote_server", "data");
        // Until the first test of this class, only the started program sends heartbeats.
        private static readonly long FirstTest;

        /// <summary>
        /// Runs when the class is first touched, before any of its tests, so beats timed before
        /// FirstTest can only come from the program itself.
        /// </summary>
        static BackgroundJobTests() => FirstTest = DateTimeOffset.Now.ToUnixTimeMilliseconds();

        /// <summary>
        /// The parameter only makes xUnit provide the shared program; nothing is kept.
        /// </summary>
        public BackgroundJobTests(ProgramFixture program) { }

        /// <summary>
        /// xUnit disposes the instance after each test, so a canned heartbeat answer never outlives
        /// the test that posted it.
        /// </summary>
        public void Dispose() => Http("DELETE", "/_heartbeat");

        /// <summary>
        /// GET uses a full URL as given and prefixes a relative path with TestTools.Stand; any
        /// other method uploads body to TestTools.Stand + path and returns the reply text.
        /// </summary>
        private static string Http(string method, string path, string body = "")
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
                return method == "GET" ? client.DownloadString(path.StartsWith("http") ? path : TestTools.Stand + path) : client.UploadString(TestTools.Stand + path, method, body);
        }

        /// <summary>
        /// Highest seq in the record, or 0 when it is empty; for example, with a last seq of 41, a
        /// filter of seq &gt; 41 sees only requests made after this point.
        /// </summary>
        private static int LastSeq => TestTools.Record(e => true).Select(e => (int)e["seq"]).DefaultIfEmpty(0).Max();

        private static bool IsHeartbeat(JObject e) => (string)e["endpoint"] == "heartbeat";

        /// <summary>Runs the heartbeat job once against the answer; returns the request it sent.</summary>
        private static JObject Beat(JObject answer = null)
        {
            // With no answer, the server keeps whatever heartbeat answer it already has.
            if (answer != null) Http("POST", "/_heartbeat", answer.ToString());
            // Read before Execute, so the search below sees only requests made by this run.
            var seq = LastSeq;
            ((IJob)new HeartBeatScheduler()).Execute();
            // The newest heartbeat recorded after seq, or null if the job sent none.
            return TestTools.Record(e => IsHeartbeat(e) && (int)e["seq"] > seq).LastOrDefault();
        }

        /// <summary>
        /// A heartbeat answer that points the update at setup.exe on the server; the notes text
        /// "notes " + version is what the update test expects to find in UpdateNotes.txt.
        /// </summary>
        private static JObject Update(int status, string version) => new JObject
        {
            ["status"] = status, ["version"] = version, ["url"] = TestTools.Stand + "/update/setup.exe", ["attachment"] = "notes " + version
        };

        /// <summary>
        /// One notificationPluginVos entry with isRepeat "0", which the notification test relies on
        /// when it checks the page is not fetched again.
        /// </summary>
        private static JObject Notice(string id, string path) => new JObject
        {
            ["id"] = id, ["path"] = path, ["link"] = TestTools.Stand + "/files/sample.pdf", ["duration"] = "3", ["isRepeat"] = "0"
        };

        /// <summary>What the program logs from now on.</summary>
        private static Func<string> LogFrom()
        {
            // Picks the most recently written file in Log/Info; Last throws if the folder holds no
            // files.
            var file = Directory.GetFiles(Path.Combine(Home, "Log", "Info")).OrderBy(File.GetLastWriteTime).Last();
            // The file's current length in bytes becomes the offset that marks "from now on".
            var from = new FileInfo(file).Length;
            // Each call rereads the same file and decodes only the bytes past the offset.
            return () => Encoding.UTF8.GetString(File.ReadAllBytes(file).Skip((int)from).ToArray());
        }

        [Fact]
        public void StartSendsSignedHeartbeatWithMachineFacts()
        {
            // Start of the test process, used as the lower bound of the window for beats the
            // program sent on its own.
            var started = new DateTimeOffset(Process.GetCurrentProcess().StartTime).ToUnixTimeMilliseconds();
            var seq = LastSeq;
            // The one the start sent, or (when the record was cleared since) the next timed one.
            JObject beat = null;
            // Since && binds tighter than ||, a heartbeat matches if it came after seq, or if its
            // heartbeatTime lies in [started, FirstTest).
            Assert.True(TestTools.Until(() => (beat = TestTools.Record(e => IsHeartbeat(e) && ((int)e["seq"] > seq
                || (long)e["json"]["heartbeatTime"] >= started && (long)e["json"]["heartbeatTime"] < FirstTest)).FirstOrDefault()) != null, 70));

            // The device ID (another test may have changed it since).
            var uuid = (string)beat["query"]["uuid"];
            // 32 lowercase hex digits, the form of Guid.ToString("N").
            Assert.Matches("^[0-9a-f]{32}$", uuid);
            var body = beat["json"];
            // Compared in order: the query's version, the body's uuid against the query's uuid,
            // pluginVersion, printLocation and the machine name.
            Assert.Equal(new[] { "3.0.0.0", uuid, "3.0.0.0", "STUB-LOC-01", Environment.MachineName },
                new[] { beat["query"]["version"], body["uuid"], body["pluginVersion"], body["printLocation"], body["computerName"] }.Select(v => (string)v));
            // SignatureVerifies returns text, so the expected value is the string "True".
            Assert.Equal("True", TestTools.SignatureVerifies(beat));
            // Only presence is checked, because these values differ from machine to machine.
            Assert.All(new[] { "osName", "cpuName", "cpuId", "ipAddress" }, fact => Assert.False(string.IsNullOrEmpty((string)body[fact]), fact));
        }

        [Fact]
        public void HeartbeatWithNewerVersionDownloadsTheInstaller()
        {
            // Ticks make the version unique to this run, so Update has no folder for it yet, and
            // 9.0 ranks above the client's 3.0.0.0.
            var version = "9.0." + DateTime.Now.Ticks;
            var folder = Path.Combine(Home, "Update", version);
            // Beat returns after Execute, so the download has to finish within the job run for the
            // file checks below to pass.
            Beat(Update(202, version));

            // Byte-for-byte comparison with the installer the server serves.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Data, "update", "setup.exe")), File.ReadAllBytes(Path.Combine(folder, "setup.exe")));
            Assert.Equal("notes " + version, File.ReadAllText(Path.Combine(folder, "UpdateNotes.txt")));
            // Removed so that repeated runs do not pile up folders under Update.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void HeartbeatUpdatesOnlyForAnotherVersionWith202Or400()
        {
            var other = "9.1." + DateTime.Now.Ticks;
            var seq = LastSeq;
            // The client's own version; another version with a status that asks for nothing.
            Beat(Update(202, "3.0.0.0"));
            // Status 200 with another version, like 202 with the client's own version, must not
            // reach the update endpoint.
            Beat(Update(200, other));
            // Covers both beats, since seq was read before the first one.
            Assert.Empty(TestTools.Record(e => (int)e["seq"] > seq && (string)e["endpoint"] == "update"));
            // 400: the client's download failed, so it is fetched again.
            Beat(Update(400, other));
            // Status 400 with the other version downloads the installer.
            Assert.True(File.Exists(Path.Combine(Home, "Update", other, "setup.exe")));
            Directory.Delete(Path.Combine(Home, "Update", other), true);
        }

        [Fact]
        public void UpdateCheckComparesVersionsPartByPart()
        {
            // Found by name through UpdateWin's assembly; CreateInstance with nonPublic true also
            // accepts a non-public parameterless constructor.
            var check = typeof(TELVOVIO.OpenCloudPrint.PrintClient.Win.UpdateWin).Assembly.GetType("TELVOVIO.OpenCloudPrint.PrintClient.Check.AutoUpdate");
            // Saved so that the finally block can restore it for the other tests that read
            // "version".
            var shipped = CachUtile.GetValue("version");
            try
            {
                // Older than the stand-in's version.txt, 3.0.0.1.
                CachUtile.Add("version", "2.10.0.0");
                Assert.Equal("LocalVersionSmallerThanServerVision", check.GetMethod("NeedUpdateVersion").Invoke(Activator.CreateInstance(check, true), null).ToString());
            }
            finally
            {
                CachUtile.Add("version", shipped);
            }
        }

        [Fact]
        public void HeartbeatAnswerWithoutVersionOrIdentifyUpdatesNothing()
        {
            // Set to "1" so the test can tell whether the job wrote the value.
            CachUtile.Add("showIdentify", "1");
            var answer = Update(202, null);
            // Update(202, null) still carries a null version key; removing it leaves the answer
            // with no version property at all.
            answer.Remove("version");
            var seq = LastSeq;
            // The heartbeat itself is still sent.
            Assert.NotNull(Beat(answer));
            Assert.Empty(TestTools.Record(e => (int)e["seq"] > seq && (string)e["endpoint"] == "update"));
            // The job writes "2" even though this answer carries no showIdentify.
            Assert.Equal("2", CachUtile.GetValue("showIdentify"));
        }

        [Fact]
        public void HeartbeatNotificationIsShownRecordedAndReported()
        {
            // Random ids keep entries from earlier runs in the status file from matching.
            var id = "n" + Guid.NewGuid().ToString("N");
            // No page exists for this id's path, so the notice cannot be fetched.
            var missing = "m" + Guid.NewGuid().ToString("N");
            var answer = new JObject
            {
                ["status"] = 200, ["showIdentify"] = "1",
                ["notificationPluginVos"] = new JArray(Notice(id, "/notice/sample.html"), Notice(missing, "/notice/" + missing + ".html"))
            };
            var seq = LastSeq;
            Beat(answer);

            // The "1" from the answer is stored as given.
            Assert.Equal("1", CachUtile.GetValue("showIdentify"));
            // A form with this title shows that the notice page was displayed.
            Assert.True(TestTools.Until(() => Application.OpenForms.Cast<Form>().Any(f => f.Text == "Stub notification"), 3));
            // The status file on disk holds a JSON array of recorded notices.
            var recorded = JArray.Parse(File.ReadAllText(AppManagementInfo.GetNotificationStatusFile));
            // Single also asserts that the id was recorded exactly once.
            var entry = recorded.Single(n => (string)n["id"] == id);
            Assert.Equal(new[] { id }, entry["status"].ToObject<string[]>());
            Assert.Equal("1", (string)entry["noDisplay"]);
            // A notice the server cannot serve is neither shown nor recorded.
            Assert.DoesNotContain(recorded, n => (string)n["id"] == missing);

            // The next heartbeat reports it and, as it is not to be repeated, does not fetch it
            // again (it was fetched twice: the check and the page).
            var next = Beat(answer);
            // notificationStatus is JSON text inside the body, so it is parsed a second time.
            Assert.Contains(id, JArray.Parse((string)next["json"]["notificationStatus"]).ToObject<string[]>());
            // Counted from before the first beat: the check and the page in the first run, and
            // nothing in the second.
            Assert.Equal(2, TestTools.Record(e => (int)e["seq"] > seq && (string)e["path"] == "/notice/sample.html").Length);
        }

        [Fact]
        public void HeartbeatServerFailureIsLoggedAndNextRunGoesOn()
        {
            // The stand-in answers with a gateway's error page, as when the service behind it is down.
            CachUtile.Add("showIdentify", "1");
            Http("POST", "/_heartbeat", "\"<html><body>502 Bad Gateway</body></html>\"");
            var logged = LogFrom();
            ((IJob)new HeartBeatScheduler()).Execute();
            Assert.Contains("HBS error:", logged());
            Assert.Equal("1", CachUtile.GetValue("showIdentify"));

            Http("DELETE", "/_heartbeat");
            Assert.NotNull(Beat());
            Assert.Equal("2", CachUtile.GetValue("showIdentify"));
        }

        [Fact]
        public void TemplateJobWritesTheCacheFileThatTelegramsByCodeRead()
        {
            // A version of its own gives the template a cache key new to this run.
            var version = Guid.NewGuid().ToString("N");
            // The cache keys the template by this URL, as "template_" + url.
            var url = ConfigurationManager.AppSettings["GetTemplateContentCodeURL"] + "?tempCode=sample&tempVersion=" + version;
            // Sends a version 3 print telegram over Telegrams.Fleck, waits for the reply that
            // contains its requestId, and measures the image returned for outputType "2".
            Func<Size> render = () =>
            {
                // A fresh requestId lets the reply filter pick out this telegram's answer.
                var id = Guid.NewGuid().ToString("N");
                var document = new JObject { ["documentId"] = "1", ["templateCode"] = "sample", ["templateVersion"] = version, ["printData"] = File.ReadAllText(Path.Combine(Data, "sample-printdata.json")) };
                var task = new JObject
                {
                    ["callSystem"] = "test", ["operator"] = "test", ["documents"] = new JArray(document),
                    ["outputConfig"] = new JArray(new JObject { ["outputType"] = "2", ["fileRatio"] = "1" })
                };
                var telegram = new JObject { ["version"] = "3", ["cmd"] = "print", ["requestId"] = id, ["task"] = task };
                var reply = JObject.Parse(Telegrams.Ask(Telegrams.Fleck, telegram.ToString(), r => r.Contains(id)));
                Assert.Equal("1000", (string)reply["code"]);
                using (var image = Image.FromStream(new MemoryStream(Convert.FromBase64String((string)reply["detail"]["output"][0]["fileData"]))))
                    return image.Size;
            };
            // Counts server fetches of this template version only.
            Func<int> fetched = () => TestTools.Record(e => (string)e["endpoint"] == "template_by_code" && (string)e["query"]["tempVersion"] == version).Length;
            var first = render();
            // The first render has to fetch the template once.
            Assert.Equal(1, fetched());
            // 100 x 150 mm gives a height of 150 per 100 of width; integer division and pixel
            // rounding are allowed five either way.
            Assert.InRange(first.Height * 100 / first.Width, 145, 155); // 100 x 150 mm

            ((IJob)new GetTemplateScheduler()).Execute();
            // The cache file is base64 text of a JSON array; both calls here pass false to decode
            // before parsing.
            var cached = JArray.Parse(Base64Utile.base64enorde(File.ReadAllText(AppManagementInfo.GetResourceTemplateCacheFile), false));
            var entry = cached.Single(t => (string)t["url"] == url);
            // Both sides go through JObject, so differences in whitespace or formatting do not
            // count.
            Assert.Equal(JObject.Parse(File.ReadAllText(Path.Combine(Data, "templates", "sample.json"))).ToString(),
                JObject.Parse(Base64Utile.base64enorde((string)entry["tempData"], false)).ToString());

            // As after a restart: nothing in memory, the list read from the file.
            CachUtile.Delete("template_" + url);
            // Reloads the template list from the cache file into memory.
            new TemplateProcess().InitialCacheList();
            Assert.Equal(first, render());
            // Still one fetch, so the second render used the cached template.
            Assert.Equal(1, fetched());
        }

        [Fact]
        public void SettingsCacheJobLoadsTheDictTable()
        {
            // A random name keeps the row apart from real settings and from earlier runs.
            var dict = new DictManager();
            var name = "t7" + Guid.NewGuid().ToString("N");
            dict.Insert(new DictEntity(name, "first", "test"));
            try
            {
                // Each run copies the row's current value into CachUtile under its name.
                new RefreshCacheScheduler().Execute();
                Assert.Equal("first", CachUtile.GetValue(name));
                var row = dict.GetList(x => x.name == name).Single();
                row.value = "second";
                dict.Update(row);
                new RefreshCacheScheduler().Execute();
                Assert.Equal("second", CachUtile.GetValue(name));
            }
            finally
            {
                // Deletes both the row and the cache entry, so later runs of the job cannot bring
                // the entry back.
                dict.Delete(x => x.name == name);
                CachUtile.Delete(name);
            }
        }

        /// <summary>QuartzNet's QuartzServer on a scheduler of its own (Settings), not the start's.</summary>
        private class OwnQuartzServer : QuartzServer
        {
            /// <summary>
            /// CreateSchedulerFactory runs during construction, as the TypeLoadException from new
            /// OwnQuartzServer shows, so Settings must be set before each new.
            /// </summary>
            public static NameValueCollection Settings;
            protected override ISchedulerFactory CreateSchedulerFactory() => new StdSchedulerFactory(Settings);
        }

        private class SlowJob : Quartz.IJob
        {
            /// <summary>
            /// volatile because a Quartz worker thread writes it and the test thread reads it.
            /// </summary>
            public static volatile bool Done;
            public async Task Execute(IJobExecutionContext context) { await Task.Delay(2000); Done = true; }
        }

        [Fact]
        public void QuartzServerFailsOnBadConfigurationAndStopWaitsForRunningJobs()
        {
            // A new instanceName avoids getting back a scheduler already created under that name;
            // the job store type cannot be loaded.
            OwnQuartzServer.Settings = new NameValueCollection { ["quartz.scheduler.instanceName"] = "own-" + Guid.NewGuid(), ["quartz.jobStore.type"] = "No.Such.JobStore, Nowhere" };
            Assert.Throws<TypeLoadException>(() => new OwnQuartzServer());

            OwnQuartzServer.Settings = new NameValueCollection { ["quartz.scheduler.instanceName"] = "own-" + Guid.NewGuid() };
            var server = new OwnQuartzServer();
            server.Start();
            // A StartNow trigger with no schedule fires once.
            server.Scheduler.ScheduleJob(JobBuilder.Create<SlowJob>().Build(), TriggerBuilder.Create().StartNow().Build()).Wait();
            // Waits until the job is running, so Stop is called in the middle of its two seconds.
            Assert.True(TestTools.Until(() => server.Scheduler.GetCurrentlyExecutingJobs().Result.Count == 1));
            server.Stop();
            // Done is true right after Stop, so Stop waited for the running job to finish.
            Assert.True(SlowJob.Done);
        }

        [Fact]
        public void QuartzDashboardListsTheSchedulersJobs()
        {
            // The scheduler the start made; a ClearLogJob runs on it with the start's container.
            var scheduler = StdSchedulerFactory.GetDefaultScheduler().Result;
            // A unique job name keeps the dashboard row check tied to this run.
            var name = "clear-" + Guid.NewGuid().ToString("N");
            var logged = LogFrom();
            scheduler.ScheduleJob(JobBuilder.Create<ClearLogJob>().WithIdentity(name).Build(),
                TriggerBuilder.Create().StartNow().WithSimpleSchedule(s => s.WithIntervalInHours(1).RepeatForever()).Build()).Wait();
            try
            {
                // The job's own log line shows it ran and resolved its parts.
                Assert.True(TestTools.Until(() => logged().Contains("ClearLogJobImpl - NotificationRefresher.RefreshNotificationArea."), 10));
                // The dashboard address comes from the CrystalQuartzUrl setting, with "quartz"
                // appended.
                var page = Http("GET", ConfigurationManager.AppSettings["CrystalQuartzUrl"] + "quartz");
                Assert.Contains("DefaultQuartzScheduler</b> (NON_CLUSTERED): started", page);
                // The row shows the job name next to the job type's full name.
                Assert.Contains("<td>" + name + "</td><td>" + typeof(ClearLogJob).FullName + "</td>", page);
            }
            finally
            {
                // Without deletion, the hourly job would stay on the shared scheduler.
                scheduler.DeleteJob(new JobKey(name)).Wait();
            }
        }
    }
}

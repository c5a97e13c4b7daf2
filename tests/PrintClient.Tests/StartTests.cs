using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Autofac;
using MediatR;
using TELVOVIO.OpenCloudPrint.Common;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.DataAccess;
using TELVOVIO.OpenCloudPrint.IOC.MediatorContainer;
using TELVOVIO.OpenCloudPrint.Mediator;
using TELVOVIO.OpenCloudPrint.PrintClient;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using Xunit;

namespace PrintClient.Tests
{
    /// <summary>
    /// The start: the data file, the mediator bound to the main window, the device ID.
    /// </summary>
    public class StartTests
    {
        public StartTests()
        {
            DbSchema.CreateMissingTables();
        }

        [Fact]
        public void PrintJobNotificationLandsInTheTableAndTheGrid()
        {
            using (var form = new MainForm())
            {
                form.Show();
                Program.RegisterMediator(form);
                var jobId = Guid.NewGuid().ToString("N");
                var mediator = MediatRContainer.Container.Resolve<IMediator>();
                mediator.Publish(new PrintJobNotification
                {
                    JobID = jobId, Status = 3, PrintName = "PDF", Num = 2, Version = 1,
                    Note = "paper out", CreateTime = DateTime.Now, UpdateTime = DateTime.Now
                }).Wait();

                var watch = Stopwatch.StartNew();
                while (form.PrintJobGrid.Rows.Count == 0 && watch.ElapsedMilliseconds < 5000)
                {
                    Application.DoEvents();
                }
                var row = form.PrintJobGrid.Rows[0];
                Assert.Equal(jobId, row.Cells["JobID"].Value);
                Assert.Equal("失败", row.Cells["Status"].Value);
                Assert.Equal("paper out", row.Cells["Note"].Value);

                var stored = new PrintJobManager().GetList(x => x.job_id == jobId).Single();
                Assert.Equal(3, stored.status);
                Assert.Equal("PDF", stored.print_name);
                Assert.Equal(2, stored.num);
            }
        }

        [Fact]
        public void GetUUIDFillsWhicheverStoreIsMissing()
        {
            var dict = new DictManager();
            Action clearDict = () => dict.Delete(x => x.name == "UUID");
            Action clearRegistry = () => Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\TELVOVIO\OpenCloudPrint", false);
            Func<string> dictValue = () => dict.GetList(x => x.name == "UUID").Single().value;

            // Both empty: a new 32-digit ID goes into both.
            clearDict(); clearRegistry();
            var created = AppManagementInfo.GetUUID();
            Assert.Matches("^[0-9a-f]{32}$", created);
            Assert.Equal(created, dictValue());
            Assert.Equal(created, RegistryKeyUtile.GetUUID());

            // Only the registry: the table gets the registry's ID.
            clearDict();
            Assert.Equal(created, AppManagementInfo.GetUUID());
            Assert.Equal(created, dictValue());

            // Only the table: the registry gets the table's ID.
            clearRegistry();
            Assert.Equal(created, AppManagementInfo.GetUUID());
            Assert.Equal(created, RegistryKeyUtile.GetUUID());

            // Both, differing: the registry wins and the table follows.
            RegistryKeyUtile.SetUUID("0123456789abcdef0123456789abcdef");
            Assert.Equal("0123456789abcdef0123456789abcdef", AppManagementInfo.GetUUID());
            Assert.Equal("0123456789abcdef0123456789abcdef", dictValue());
        }
    }
}

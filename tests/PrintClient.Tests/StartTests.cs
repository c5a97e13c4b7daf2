/*
 * Tests run against the program that ProgramFixture started once for the "Program" collection, so
 * they share its main window, data file, registry key and mediator container. The first test
 * publishes a print-job notification through the resolved mediator and checks that it reaches both
 * the grid and the print-job table. The grid is polled on the window thread. The second test
 * drives AppManagementInfo.GetUUID through each mix of dict row and registry value, then puts back
 * what it found. The last test checks DictManager.GetById on a hit and a miss.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Autofac;
using MediatR;
using TELVOVIO.OpenCloudPrint.Common;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.DataAccess;
using TELVOVIO.OpenCloudPrint.DataAccess.Entities;
using TELVOVIO.OpenCloudPrint.IOC.MediatorContainer;
using TELVOVIO.OpenCloudPrint.Mediator;
using Xunit;

namespace PrintClient.Tests
{
    /// <summary>
    /// The start: the data file, the mediator bound to the main window, the device ID.
    /// </summary>
    [Collection("Program")]
    public class StartTests
    {
        private readonly ProgramFixture program;

        public StartTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void PrintJobNotificationLandsInTheTableAndTheGrid()
        {
            // An "N" GUID is 32 hex digits with no dashes, so the row found by JobID can only be
            // this test's.
            var jobId = Guid.NewGuid().ToString("N");
            var mediator = MediatRContainer.Container.Resolve<IMediator>();
            // Wait blocks until Publish's task completes; the grid is still polled below instead
            // of read at once.
            mediator.Publish(new PrintJobNotification
            {
                JobID = jobId, Status = 3, PrintName = "PDF", Num = 2, Version = 1,
                Note = "paper out", CreateTime = DateTime.Now, UpdateTime = DateTime.Now
            }).Wait();

            var grid = program.MainForm.PrintJobGrid;
            // WaitFor runs the lambda through Invoke every 100 ms for up to 20 s, so Rows is only
            // touched on the window thread.
            Assert.True(program.WaitFor(() => grid.Rows.Cast<DataGridViewRow>().Any(r => (string)r.Cells["JobID"].Value == jobId)));
            var row = program.OnWindow(() => grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells["JobID"].Value == jobId));
            // The grid shows status 3 as this text, while the table keeps the number 3, as checked
            // below.
            Assert.Equal("失败", row.Cells["Status"].Value);
            Assert.Equal("paper out", row.Cells["Note"].Value);

            // Single fails both when the notification wrote no row and when it wrote more than
            // one.
            var stored = new PrintJobManager().GetList(x => x.job_id == jobId).Single();
            Assert.Equal(3, stored.status);
            Assert.Equal("PDF", stored.print_name);
            Assert.Equal(2, stored.num);
        }

        [Fact]
        public void GetUUIDFillsWhicheverStoreIsMissing()
        {
            var dict = new DictManager();
            Action clearDict = () => dict.Delete(x => x.name == "UUID");
            Action clearRegistry = () => Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\TELVOVIO\OpenCloudPrint", false);
            Func<string> dictValue = () => dict.GetList(x => x.name == "UUID").Single().value;
            // Both stores are read before anything is cleared, so finally can restore them.
            var foundRow = dict.GetList(x => x.name == "UUID").SingleOrDefault();
            var foundRegistry = RegistryKeyUtile.GetUUID();
            try
            {
                // Both empty: a new 32-digit ID goes into both.
                clearDict(); clearRegistry();
                var created = AppManagementInfo.GetUUID();
                Assert.Matches("^[0-9a-f]{32}$", created);
                Assert.Equal(created, dictValue());
                Assert.Equal(created, RegistryKeyUtile.GetUUID());

                // Only the registry: the table gets the registry's ID.
                clearDict();
                // With the dict row gone, GetUUID must return the registry's ID and write it back
                // into the table.
                Assert.Equal(created, AppManagementInfo.GetUUID());
                Assert.Equal(created, dictValue());

                // Only the table: the registry gets the table's ID.
                clearRegistry();
                Assert.Equal(created, AppManagementInfo.GetUUID());
                Assert.Equal(created, RegistryKeyUtile.GetUUID());

                // Both, differing: the registry wins and the table follows.
                RegistryKeyUtile.SetUUID("0123456789abcdef0123456789abcdef");
                // Both stores now hold different IDs, and the registry's value has to win.
                Assert.Equal("0123456789abcdef0123456789abcdef", AppManagementInfo.GetUUID());
                Assert.Equal("0123456789abcdef0123456789abcdef", dictValue());
            }
            finally
            {
                // The device ID found goes back into both stores.
                clearDict(); clearRegistry();
                // Both stores were cleared first, so a store that held nothing at the start holds
                // nothing again.
                if (foundRow != null) dict.Insert(new DictEntity("UUID", foundRow.value, foundRow.note));
                if (foundRegistry != null) RegistryKeyUtile.SetUUID(foundRegistry);
            }
        }

        [Fact]
        public void GetByIdReturnsTheRowOrNull()
        {
            var dict = new DictManager();
            // The test needs a "port" row to exist; the ID -1 is expected to match no row, so
            // GetById returns null.
            var port = dict.GetList(x => x.name == "port").Single();
            Assert.Equal(port.value, dict.GetById(port.id).value);
            Assert.Null(dict.GetById(-1));
        }
    }
}

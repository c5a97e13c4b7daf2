using System;
using System.Threading;
using System.Windows.Forms;
using TELVOVIO.OpenCloudPrint.PrintClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrintClient.Tests
{
    /// <summary>
    /// The program started once for all tests, as Program.Main starts it: its main window runs on
    /// a window thread of its own.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        public MainForm MainForm { get; private set; }

        public ProgramFixture()
        {
            var ready = new ManualResetEventSlim();
            Exception error = null;
            var windowThread = new Thread(() =>
            {
                try
                {
                    MainForm = Program.Start();
                    MainForm.Shown += (s, e) => ready.Set();
                    Application.Run(MainForm);
                }
                catch (Exception ex)
                {
                    error = ex;
                    ready.Set();
                }
            });
            windowThread.SetApartmentState(ApartmentState.STA);
            windowThread.IsBackground = true;
            windowThread.Start();
            ready.Wait(TimeSpan.FromMinutes(1));
            if (error != null) throw error;
        }

        /// <summary>
        /// Runs the call on the window thread.
        /// </summary>
        public T OnWindow<T>(Func<T> call)
        {
            return (T)MainForm.Invoke(call);
        }

        /// <summary>
        /// Waits until the condition holds, checking it on the window thread.
        /// </summary>
        public bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < until)
            {
                if (OnWindow(condition)) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        public void Dispose()
        {
            BackgroundJobs.Stop();
        }
    }

    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }
}

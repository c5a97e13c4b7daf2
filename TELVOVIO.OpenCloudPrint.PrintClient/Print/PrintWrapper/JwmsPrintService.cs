/*
 * Runs a long-lived background task that polls a shared queue of TelegramContext items until
 * StopAsync cancels it. StartAsync creates a new cancellation source, hooks a warning log to it
 * and starts the polling loop; StopAsync only signals that source. PrintQueue is set from outside
 * and must be assigned before StartAsync, because the loop reads its Count on every pass.
 */
using TELVOVIO.OpenCloudPrint.Interfaces.Print;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.Model;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Drawing.Printing;
using Microsoft.Win32;
using System.Printing;
using System.Windows.Forms;
using Newtonsoft.Json;
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using System.IO;
using System.Reflection;
using TELVOVIO.OpenCloudPrint.Common;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.PrintWrapper
{
    class JwmsPrintService : IPrintWrapperService
    {
        /// <summary>
        /// The inner Combine already yields a rooted path, so the outer Combine returns it as is:
        /// Config\log4net.config under the base directory.
        /// </summary>
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Config\log4net.config")), AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Replaced on each StartAsync call, so StopAsync cancels only the most recently started
        /// loop.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource;
        public ConcurrentQueue<TelegramContext> PrintQueue { get; set; }
        public string PrinterName { get; set; } = PrintNames.DefaultPrinter;
        public Task StartAsync()
        {

            CancellationTokenSource = new CancellationTokenSource();
            // Runs when Cancel is called, so each stop writes one warning naming this printer.
            CancellationTokenSource.Token.Register(() =>
            {
                logger.Warn(PrinterName + " PrintWrapperService Stopped!");
            });
            return Task.Factory.StartNew(() =>
            {
                while (!CancellationTokenSource.IsCancellationRequested)
                {
                    // ConcurrentQueue.Count is safe to read while other threads enqueue.
                    if (PrintQueue.Count > 0)
                    {
                        try
                        {

                           
                        }
                        catch (Exception)
                        {
                           

                        }
                    }

                }
            });


        }

        public Task StopAsync()
        {
            // Null until StartAsync has run, so stopping first is a no-op.
            if (CancellationTokenSource != null)
            {
                CancellationTokenSource.Cancel();
            }
            return Task.FromResult(0);
        }

     
    }
}

/*
 * Lists local printers and supplies a paper size for a named printer. GetLocalPrinter puts the
 * default printer first, then the other installed printers. InitialPrinterOption walks that list
 * on a background task and stores each printer's default paper size in the shared static
 * listPrinterOption. GetPrinterPaperSize reads that cache and falls back to the shared
 * fPrintDocument's paper size when the printer has no entry. It can be called before or during the
 * background fill, so an early lookup may take the fallback.
 */
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.Model;
using TELVOVIO.OpenCloudPrint.PrintClient;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print
{
    public class PrintNames
    {
        /// <summary>
        /// Both loggers write through the log4net config file in the Config folder under the
        /// application's base directory.
        /// </summary>
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Its printer name is never set in this class, so it only supplies the fallback paper size
        /// in GetPrinterPaperSize.
        /// </summary>
        private static PrintDocument fPrintDocument = new PrintDocument();
        /// <summary>
        /// This cache is keyed by printer name. InitialPrinterOption refills it and
        /// GetPrinterPaperSize reads it.
        /// </summary>
        private static List<PrinterOption> listPrinterOption = new List<PrinterOption>();

        /// <summary>
        /// The system's current default printer. Mono keeps the default it read first until the
        /// installed printers are listed again, so they are listed before the name is read.
        /// </summary>
        public static string DefaultPrinter
        {
            get
            {
                try
                {
                    var installed = PrinterSettings.InstalledPrinters;
                    return new PrinterSettings().PrinterName;
                }
                catch (Exception ex)
                {
                    logger.Error(ex.Message);
                    // The error is logged, then rethrown unchanged, so GetLocalPrinter and its
                    // callers still see the failure.
                    throw;
                }
            }
        }

        public static List<string> GetLocalPrinter()
        {
            // Seeding with the default keeps it at index 0. With installed printers A and B and B
            // as default, the result is [B, A].
            List<string> printers = new List<string>() { DefaultPrinter };

            foreach (string fPrinterName in PrinterSettings.InstalledPrinters)
            {
                // Remember that the default printer is in this collection too
                // so make sure it's only added once
                if (!printers.Contains(fPrinterName))
                    printers.Add(fPrinterName);
            }

            return printers;
        }

        public static void InitialPrinterOption()
        {
            // Not awaited: the method returns at once while the cache fills in the background.
            Task.Factory.StartNew(() =>
             {
                 try
                 {
                     // Clearing first makes a repeated call replace the cache instead of appending
                     // duplicate entries.
                     listPrinterOption.RemoveAll(a => true);
                     PrintDocument fDoc = new PrintDocument();

                     foreach (string fPrinterName in GetLocalPrinter())
                     {
                         try
                         {
                             // One PrintDocument is reused. Changing its printer name makes
                             // DefaultPageSettings report that printer's page settings.
                             fDoc.PrinterSettings.PrinterName = fPrinterName;
                             PaperSize fDefaultPageSize = fDoc.DefaultPageSettings.PaperSize;
                             PrinterOption fPrinterOption = new PrinterOption();
                             fPrinterOption.printerName = fPrinterName;
                             fPrinterOption.paperSize = fDefaultPageSize;
                             listPrinterOption.Add(fPrinterOption);
                         }
                         catch (Exception ex)
                         {
                             // A printer that fails here is logged and left out of the cache, and
                             // the loop goes on to the rest.
                             logger.Error("Get printer papersize error:" + ex.Message);
                         }
                     }
                 }
                 catch (Exception ex)
                 {
                     logger.Error("InitialPrinterOption error:" + ex.Message + " ");
                 }
             });
        }

        public static PaperSize GetPrinterPaperSize(string printer)
        {
            try
            {
                PaperSize fPaperSize = new PaperSize();
                // Names must match exactly. An empty cache or no match gives null, which takes the
                // fallback branch.
                PrinterOption fOption = listPrinterOption.Count > 0 ? listPrinterOption.Find(a => a.printerName == printer) : null;
                if (fOption != null)
                {
                    fPaperSize = fOption.paperSize;
                    logger.Info("Pre Get settings.");
                }
                else
                {
                    fPaperSize = fPrintDocument.DefaultPageSettings.PaperSize;
                    logger.Info("PrintDocument DefaultPageSettings PaperSize");
                }

                return fPaperSize;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}

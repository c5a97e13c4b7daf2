using System.Linq;
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.PrintClient.Print;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Common
{
    /// <summary>
    /// Printer checks of the v3 print path.
    /// </summary>
    public class PrinterUtil
    {
        /// <summary>
        /// The printer itself when it is in the installed-printer list (the "printers" cache),
        /// else the default printer; an empty name gives the default printer too.
        /// </summary>
        public static string CheckPrinter(string printer)
        {
            if (string.IsNullOrEmpty(printer) || !CachUtile.GetDic(CommonFileds.PRINTERS).Split(',').Contains(printer))
            {
                return PrintNames.DefaultPrinter;
            }
            return printer;
        }
    }
}

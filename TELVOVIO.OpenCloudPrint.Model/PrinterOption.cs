/*
 * Pairs a printer name with a System.Drawing.Printing.PaperSize; neither value is checked against
 * the installed printers here.
 */
namespace TELVOVIO.OpenCloudPrint.Model
{
    public class PrinterOption
    {
        /// <summary>
        /// 打印机名称
        /// </summary>
        public string printerName { get; set; }

        /// <summary>
        /// 纸张大小
        /// </summary>
        public System.Drawing.Printing.PaperSize paperSize { get; set; }
    }
}

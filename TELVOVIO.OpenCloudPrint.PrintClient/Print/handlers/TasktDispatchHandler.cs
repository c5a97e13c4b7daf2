/*
 * Hands one document summary to a render service bound to a given printer and returns that
 * service's render results as JSON.
 */
using System.Threading.Tasks;
using System.Diagnostics;
using TELVOVIO.OpenCloudPrint.Model;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.impl;
using Newtonsoft.Json;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.handlers
{
    public class TasktDispatchHandler
    {
        /// <summary>
        /// Passed to each render service as its requestId.
        /// </summary>
        string _dispatchId;

        public TasktDispatchHandler(string dispatchId)
        {
            this._dispatchId = dispatchId;
        }

        public string DispathToPrinter(DocumentSummaryEntiy dse, string printer)
        {
            // The work runs as a thread-pool task, but Result blocks until it finishes, so the
            // call is synchronous. An exception inside surfaces as AggregateException.
            Task<string> task = Task<string>.Factory.StartNew(() =>
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();

                var _service = new RenderMultiPrintServiceImp()
                {
                    printer = printer,
                    requestId = this._dispatchId,
                    documentHeight = dse.pageHeight,
                    documentWidth = dse.pageWidth,
                    pageFilter = dse.pageFilter,
                };

                _service.StartRender(dse.printDocuments);

                sw.Stop();

                // Serialises the service's rdrList after StartRender returns.
                return JsonConvert.SerializeObject(_service.rdrList);
            });
            return task.Result;
        }
    }
}

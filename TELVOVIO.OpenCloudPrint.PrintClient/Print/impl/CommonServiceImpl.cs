using Newtonsoft.Json.Linq;
using TELVOVIO.OpenCloudPrint.PrintClient.Print.exception;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.impl
{
    /// <summary>
    /// The v3 query commands. Each answer is the text of a JSON object that becomes the reply's
    /// "detail"; the values are the ones BasePrintServiceController computes for the older
    /// telegrams.
    /// </summary>
    public class CommonServiceImpl
    {
        private readonly BasePrintServiceController bpsc = new BasePrintServiceController();

        /// <summary>
        /// {"printers":["default printer", ...]}
        /// </summary>
        public string GetPrinters()
        {
            bpsc.GetPrinters(string.Empty);
            return bpsc.jDetails.ToString();
        }

        /// <summary>
        /// {"version":"3.0.0.0"}
        /// </summary>
        public string GetAppVersion()
        {
            return Detail("version", bpsc.GetVersions(string.Empty));
        }

        /// <summary>
        /// {"uuid":"..."}
        /// </summary>
        public string GetUUID()
        {
            return Detail("uuid", bpsc.GetUUID(string.Empty));
        }

        /// <summary>
        /// {"serialNum":"cpu-mac-board"}
        /// </summary>
        public string GetUniqeSerialNum()
        {
            return Detail("serialNum", bpsc.GetUniqeSerialNum(string.Empty));
        }

        /// <summary>
        /// The content of an older reply under the given name. A failed reply is thrown with its
        /// message, which the v3 handler's catch turns into the reply's code and message.
        /// </summary>
        private static string Detail(string name, string reponse)
        {
            var reply = JObject.Parse(reponse);
            if ((string)reply["success"] == "false") throw new PrintException((string)reply["message"]);
            return new JObject { [name] = reply["content"]?.ToString() }.ToString();
        }
    }
}

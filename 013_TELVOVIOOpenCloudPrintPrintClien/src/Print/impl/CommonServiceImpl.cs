using Newtonsoft.Json.Linq;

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
        /// The content of an older reply under the given name.
        /// </summary>
        private static string Detail(string name, string reponse)
        {
            return new JObject { [name] = JObject.Parse(reponse)["content"]?.ToString() }.ToString();
        }
    }
}

/*
 * Declares an empty public class that holds no members or behavior.
 */
using Newtonsoft.Json.Linq;
using System.Windows.Forms;

using Newtonsoft.Json;
using TELVOVIO.OpenCloudPrint.Common;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Common
{
    public class AppReuqestResult
    {
    }
}

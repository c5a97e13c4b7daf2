/*
 * Maps JD field names used in templates to display values read from a waybill JSON object.
 * GetFiledValue returns either one property or a combination of several flag properties for each
 * field name. IsHaveFiled recognises the four JD_-prefixed names and strips the prefix, and
 * ShowType picks a background style from a transport mode name. Missing properties read as null
 * through ?., and are then skipped or replaced by a fallback property.
 */
using Newtonsoft.Json.Linq;
using System.Text;

namespace TELVOVIO.OpenCloudPrint.PrintClient.carriers
{
    /**
     * 物流商处理类
     * */
    internal class JDCarrier
    {
        /// <summary>
        /// Unknown field names return "". "transportMode" returns null when the property is absent,
        /// because it is read without a fallback.
        /// </summary>
        public string GetFiledValue(string filedName, JObject datas)
        {
            string data = "";
            switch (filedName)
            {
                case "settleType":
                    data = GetSettleType(datas);
                    break;
                case "cod":
                    data = GetCodValue(datas);
                    break;
                case "bulkOrder":
                    data = GetSepFlag(datas);
                    break;
                case "senderMobile":
                    data = GetContanct(datas);
                    break;
                case "transportMode":
                    data = datas["transportMode"]?.ToString();
                    break;
            }
            return data;
        }

        /// <summary>
        /// For the four known names this returns the part after JD_, e.g. "JD_cod" → "cod", which
        /// GetFiledValue accepts; any other name, including JD_settleType, returns null.
        /// </summary>
        public string IsHaveFiled(string filedName)
        {
            string data = null;
            switch (filedName)
            {
                case "JD_transportMode":
                    data = Split(filedName);
                    break;
                case "JD_cod":
                    data = Split(filedName);
                    break;
                case "JD_bulkOrder":
                    data = Split(filedName);
                    break;
                case "JD_senderMobile":
                    data = Split(filedName);
                    break;
            }
            return data;
        }

        public string Split(string filedName)
        {
            // Returns the text between the first and second underscore, so "a_b_c" gives "b"; a
            // name without an underscore throws IndexOutOfRangeException.
            return filedName.Split('_')[1];
        }

        public string ShowType(string value)
        {
            string type = "backgroundtext";
            // The four listed transport mode names get the text background; every other value,
            // null included, gets backgroundwhite.
            if (value == "特快送" || value == "特快送次晨" || value == "特快送即日" || value == "生鲜特快")
            {
                type = "backgroundtext";
            }
            else
            {
                type = "backgroundwhite";
            }
            return type;
        }

        public string GetSettleType(JObject data)
        {
            string vlaue = "";
            // An empty or missing settleType selects senderTel, and any settleType value selects
            // senderMobile, so the settlement text itself is never returned.
            vlaue = string.IsNullOrEmpty(data["settleType"]?.ToString()) ? data["senderTel"]?.ToString() : data["senderMobile"]?.ToString();
            return vlaue;
        }
        public string GetCodValue(JObject data)
        {
            // Each non-empty flag is appended with a trailing space in this fixed order, so cod
            // "A" and halfReceive "B" give "A B "; when all are empty the result is "".
            StringBuilder sber = new StringBuilder();
            if (!string.IsNullOrEmpty(data["cod"]?.ToString()))
            {
                sber.Append(data["cod"]?.ToString()).Append(" ");
            }
            if (!string.IsNullOrEmpty(data["returnWaybill"]?.ToString()))
            {
                sber.Append(data["returnWaybill"]?.ToString()).Append(" ");
            }
            if (!string.IsNullOrEmpty(data["chickenFeatureTag"]?.ToString()))
            {
                sber.Append(data["chickenFeatureTag"]?.ToString()).Append(" ");
            }
            if (!string.IsNullOrEmpty(data["bulkOrder"]?.ToString()))
            {
                sber.Append(data["bulkOrder"]?.ToString()).Append(" ");
            }
            if (!string.IsNullOrEmpty(data["expressLocker"]?.ToString()))
            {
                sber.Append(data["expressLocker"]?.ToString()).Append(" ");
            }
            if (!string.IsNullOrEmpty(data["lordGiftType"]?.ToString()))
            {
                sber.Append(data["lordGiftType"]?.ToString()).Append(" ");
            }
            if (!string.IsNullOrEmpty(data["halfReceive"]?.ToString()))
            {
                sber.Append(data["halfReceive"]?.ToString()).Append(" ");
            }
            return sber.ToString();
        }
        public string GetSepFlag(JObject data)
        {
            string vlaue = "";
            // Returns the first non-empty value of bulkOrder, expressLocker, lordGiftType and
            // halfReceive, in that order, or "" when all are empty.
            if (!string.IsNullOrEmpty(data["bulkOrder"]?.ToString()))
            {
                vlaue = data["bulkOrder"]?.ToString();
            }
            else if (!string.IsNullOrEmpty(data["expressLocker"]?.ToString()))
            {
                vlaue = data["expressLocker"]?.ToString();
            }
            else if (!string.IsNullOrEmpty(data["lordGiftType"]?.ToString()))
            {
                vlaue = data["lordGiftType"]?.ToString();
            }
            else if (!string.IsNullOrEmpty(data["halfReceive"]?.ToString()))
            {
                vlaue = data["halfReceive"]?.ToString();
            }
            return vlaue;
        }
        public string GetContanct(JObject data)
        {
            string vlaue = "";
            // Prefers senderMobile and falls back to senderTel, so the result is null when
            // senderMobile is empty and senderTel is absent.
            vlaue = string.IsNullOrEmpty(data["senderMobile"]?.ToString()) ? data["senderTel"]?.ToString() : data["senderMobile"]?.ToString();
            return vlaue;
        }

        public object GetValue(JObject data, string fieldName)
        {
            
            // The indexer gives null for a missing property, and that null is replaced by a JValue
            // holding "". A property that is present with JSON null is returned as that null
            // token.
            JToken jToken = null != data[fieldName] ? data[fieldName] : "";
            return jToken;
        }

    }
}

/*
 * Carries a notification id, a list of status strings and a noDisplay string; members that are
 * null are left out of the serialized JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TELVOVIO.OpenCloudPrint.Model
{
    public class NotificationEntity
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string id { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<string> status { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string noDisplay { get; set; }
    }
}

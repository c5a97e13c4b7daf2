/*
 * Carries a reply as JSON with keys key, code, success, message, status, content, detailinfo and
 * maskinfo, in that order. Each lowercase public property passes through to a private field with
 * the capitalized name. The values can be filled either through those properties or through the
 * eight-argument constructor.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Common
{
    /// <summary>
    /// [Serializable] lets formatter-based serializers such as BinaryFormatter copy the private
    /// fields, which hold the actual values.
    /// </summary>
    [Serializable]
    public class SendDomain
    {
        [JsonProperty("key", Order = 1)]
        public string key { get { return Key; } set { Key = value; } }
        [JsonProperty("code", Order = 2)]
        public string code { get { return Code; } set { Code = value; } }
        [JsonProperty("success", Order = 3)]
        public string success { get { return Success; } set { Success = value; } }
        [JsonProperty("message", Order = 4)]
        public string message { get { return Message; } set { Message = value; } }
        [JsonProperty("status", Order = 5)]
        public string status { get { return Status; } set { Status = value; } }
        [JsonProperty("content", Order = 6)]
        public string content { get { return Content; } set { Content = value; } }
        [JsonProperty("detailinfo", Order = 7)]
        public JObject detailinfo { get { return DetailInfo; } set { DetailInfo = value; } }
        [JsonProperty("maskinfo", Order = 8)]
        public string maskinfo { get { return MaskInfo; } set { MaskInfo = value; } }

        private string Code;
        private string Success;
        private string Message;
        private string Key;
        private string Status;
        private string Content;
        private JObject DetailInfo;
        private string MaskInfo;
        /// <summary>
        /// Leaves every field null, so maskinfo stays null here, whereas the eight-argument
        /// constructor defaults it to an empty string.
        /// </summary>
        public SendDomain()
        {

        }
        /// <summary>
        /// info is the message. Detail defaults to null and extendCode, serialized as "maskinfo",
        /// to an empty string, so a reply without them still serializes "maskinfo" as "".
        /// </summary>
        public SendDomain(string code, string success, string info, string key, string status, string content, JObject detail = null, string extendCode="")
        {
            Code = code;
            Success = success;
            Message = info;
            Key = key;
            Status = status;
            Content = content;
            DetailInfo = detail;
            MaskInfo = extendCode;
        }


        public SendDomain(string message)
        {
        }
    }
}

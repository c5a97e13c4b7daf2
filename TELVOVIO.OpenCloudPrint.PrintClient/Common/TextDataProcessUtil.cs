/*
 * Text helpers for print data: one turns a fixed set of HTML entities into plain characters and
 * trims the result, the other converts a Unix timestamp in seconds into a local DateTime.
 */
using System;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Common
{
    /// <summary>
    /// 打印文本数据处理工具类
    /// </summary>
    public class TextDataProcessUtil
    {
        public static string HtmlEscapeCharacterReplace(string inputStr)
        {
            string result = inputStr;
            // Order matters. "&nbsp;" comes before "&nbsp" so the semicolon is removed too, and
            // "&amp;" comes after "&lt;" and "&gt;", so "&amp;lt;" becomes "&lt;" and not "<".
            // inputStr must not be null.
            string[] searchHtmlCodeArry = { "&nbsp;", "&nbsp", "&ensp;", "&emsp;", "&lt;", "&gt;", "&amp;", "&quot;", "&times;", "&divide;" };
            foreach (string itemChar in searchHtmlCodeArry)
            {
                switch (itemChar)
                {
                    case "&nbsp":
                    case "&nbsp;":
                    case "&ensp;":
                    case "&emsp;":
                        result = result.Replace(itemChar, " ");
                        break;
                    case "&lt;":
                        result = result.Replace(itemChar, "<");
                        break;
                    case "&gt;":
                        result = result.Replace(itemChar, ">");
                        break;
                    case "&amp;":
                        result = result.Replace(itemChar, "&");
                        break;
                    case "&quot;":
                        result = result.Replace(itemChar, @"""");
                        break;
                    case "&times;":
                        result = result.Replace(itemChar, "*");
                        break;
                    case "&divide;":
                        result = result.Replace(itemChar, "/");
                        break;
                    default:
                        break;
                }
            }

            //删除末尾与起始空格
            return result.Trim();
        }

        public static DateTime GetDateTime(int timeStamp)
        {
            // The epoch is converted to local time first, then the seconds are added as ticks,
            // 10,000,000 per second. The multiplication is done in long so that large stamps do
            // not overflow int. 86400 gives the local epoch plus one day.
            DateTime time = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            long lTime = timeStamp * 10000000L;
            TimeSpan toNow = new TimeSpan(lTime);
            DateTime targetDt = time.Add(toNow);

            return targetDt;

        }


    }
}

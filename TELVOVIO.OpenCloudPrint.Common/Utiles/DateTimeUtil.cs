/*
 * Converts between DateTime values and Unix epoch milliseconds.
 */
using System;

namespace TELVOVIO.OpenCloudPrint.Common.Utiles
{
    /// <summary>
    /// Local times as Unix milliseconds and back.
    /// </summary>
    public class DateTimeUtil
    {
        public static long ConvertDateTimeToLong(DateTime time)
        {
            // DateTimeOffset treats a Utc-kind time as UTC and a Local or Unspecified one as local
            // time.
            return new DateTimeOffset(time).ToUnixTimeMilliseconds();
        }

        public static DateTime ConvertLongToDateTime(long milliseconds)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).LocalDateTime;
        }
    }
}

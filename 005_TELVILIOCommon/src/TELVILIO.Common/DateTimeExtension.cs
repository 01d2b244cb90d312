/*
 * Time helpers for UTC values. GetUTC returns the current UTC time. The two GetWib overloads add a
 * fixed seven hours to a DateTime and format the result: one uses a set pattern ending in " WIB",
 * the other uses a format the caller passes.
 */
using System;
using System.Linq.Expressions;
using System.Linq.Dynamic;
using TELVILIO.Common.Models;

namespace TELVILIO.Common.Extension
{
    public static class DateTimeExtension
    {
        /// <summary>
        /// Get Current UTC Time +0:00
        /// </summary>
        /// <returns></returns>
        public static DateTime GetUTC()
        {
            return DateTime.UtcNow;
        }

        public static String GetWib(this DateTime utcDateTime)
        {
            var wib = 7; //+7 UTC
            // There is no daylight-saving rule and the input's Kind is not checked, so any value
            // is shifted by the same seven hours. For example, 18:30 becomes 01:30 on the next
            // day. Month names come from the current culture.
            var wibDateTime = utcDateTime.AddHours(wib);
            return wibDateTime.ToString("dd MMMM yyyy - HH:mm") + " WIB";
        }

        public static String GetWib(this DateTime utcDateTime, string format)
        {
            var wib = 7; //+7 UTC
            var wibDateTime = utcDateTime.AddHours(wib);
            return wibDateTime.ToString(format) ?? "";
        }
    }
}

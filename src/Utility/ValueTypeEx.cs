/*
 * DateTime extension methods that compute month differences and the start or end of the day,
 * month, quarter and year that contain a date, plus helpers that turn nullable values into
 * strings. End-of-period results are set to 23:59:59 with no fractional second. TimeToToday and
 * IsInToday build today's times by parsing time-only strings through ParseTo.
 */
using System;

namespace Branebex.Common.Utility
{
    /// <summary>
    /// 日期时间扩展
    /// </summary>
    public static class ValueTypeEx
    {
        /// <summary>
        ///  转换成月份数
        /// </summary>
        public static int MonthSubstract(this DateTime sourceDate, DateTime date)
        {
            var yearSub = sourceDate.Year - date.Year;
            var monthSub = sourceDate.Month - date.Month;
            // Days are ignored: 2009-03-31 minus 2009-02-01 gives 0*12 + 1 = 1, and if date has
            // the later year and month the count is negative.
            return yearSub * 12 + monthSub;
        }

        /// <summary>
        /// 返回当天的开始时间如（2009-1-12 00:00:00）
        /// </summary>
        public static DateTime TheFirstTimeOfToday(this DateTime dt)
        {
            return dt.Date;
        }

        /// <summary>
        /// 返回当天的最后时间如（2009-1-12 23:59:59）
        /// </summary>
        public static DateTime TheLastTimeOfToday(this DateTime dt)
        {
            var timeSpan = new TimeSpan(23, 59, 59);
            // Adding 23:59:59 minus the time of day drops any milliseconds: 10:30:15.5 becomes
            // 23:59:59.0 on the same date.
            return dt.Add(timeSpan - dt.TimeOfDay);
        }

        /// <summary>
        /// 返回这个月的最开始时间如（2009-1-1 00:00:00）
        /// </summary>
        public static DateTime TheFirstDayOfThisMonth(this DateTime dt)
        {
            return dt.AddDays(-(dt.Day) + 1).Add(-dt.TimeOfDay);
        }

        /// <summary>
        /// 返回这个月的最后时间如（2009-1-31 23:59:59）
        /// </summary>
        public static DateTime TheLastDayOfThisMonth(this DateTime dt)
        {
            var timeSpan = new TimeSpan(23, 59, 59);
            // Stepping back to day 1 before AddMonths avoids month-end clamping. 2009-02-10 08:00
            // goes to 02-01, then 03-01, then 02-28, then adds 15:59:59 to give 2009-02-28
            // 23:59:59.
            DateTime result = dt.AddDays(-(dt.Day) + 1).AddMonths(1);
            result = result.AddDays(-1);
            return result.Add(timeSpan - dt.TimeOfDay);
        }

        /// <summary>
        /// 返回今年的第一天如（2009-1-1 00:00:00）
        /// </summary>
        public static DateTime TheFirstDayOfThisYear(this DateTime dt)
        {
            DateTime result = dt.AddMonths(-(dt.Month) + 1);
            // The day is subtracted after moving to January, which has 31 days, so AddMonths never
            // clamps it: 2009-03-31 becomes 01-31 and then 01-01.
            result = result.AddDays(-(dt.Day) + 1);
            return result.Add(-dt.TimeOfDay);
        }

        /// <summary>
        /// 返回今年的最后时间如（2009-12-31 23:59:59）
        /// </summary>
        public static DateTime TheLastDayOfThisYear(this DateTime dt)
        {
            var timeSpan = new TimeSpan(23, 59, 59);
            DateTime result = dt.AddDays(-(dt.Day) + 1).AddYears(1);
            result = result.AddMonths(-(dt.Month) + 1);
            result = result.AddDays(-1);
            return result.Add(timeSpan - dt.TimeOfDay);
        }

        /// <summary>
        /// 返回这个季度的第一天（2009-1-1 00:00:00）
        /// </summary>
        public static DateTime TheFirstDayOfThisQuarter(this DateTime dt)
        {
            DateTime result = dt.AddDays(-(dt.Day) + 1);
            // Unary minus binds before %, and C# % keeps the sign of the left operand, so May
            // gives -(4) % 3 = -1 (April) and March gives -2 (January).
            result = result.AddMonths(-(dt.Month - 1) % 3);
            return result.Add(-dt.TimeOfDay);
        }

        /// <summary>
        /// 返回这个季度的最后时间如（2009-3-31 23:59:59）
        /// </summary>
        public static DateTime TheLastDayOfThisQuarter(this DateTime dt)
        {
            var timeSpan = new TimeSpan(23, 59, 59);
            // For May, 3 - 4 % 3 = 2, and two months after May 1 is July 1; one day back gives
            // 2009-06-30.
            DateTime result = dt.AddDays(-(dt.Day) + 1).AddMonths((3) - (dt.Month - 1) % 3);
            result = result.AddDays(-1);
            return result.Add(timeSpan - dt.TimeOfDay);
        }

        /// <summary>
        /// 返回今天中与这个时间的时分秒相同的时间
        /// </summary>
        public static DateTime TimeToToday(this DateTime dt)
        {
            // DateTime.Parse, registered for ParseTo, fills a missing date with the current date,
            // so only the hours, minutes and seconds of dt are kept.
            return ("" + dt.ToString("HH:mm:ss")).ParseTo<DateTime>();
        }

        /// <summary>
        /// 判断一个时间是不是在今天之内（今天 00:00:00 到 今天 23:59:59）
        /// </summary>
        public static bool IsInToday(this DateTime dt)
        {
            DateTime start = ("00:00:00").ParseTo<DateTime>();
            DateTime end = ("23:59:59").ParseTo<DateTime>();
            // Both ends are inclusive and are built from the current date at the time of the call.
            return dt >= start && dt <= end;
        }

        /// <summary>
        /// 可空DateTime转换成String
        /// </summary>
        public static string ToStringEx(this DateTime? input, string format)
        {
            if (input.HasValue)
            {
                return input.Value.ToString(format);
            }
            return string.Empty;
        }

        /// <summary>
        /// 可空数转换成String
        /// </summary>
        public static string ToStringEx<T>(this T? input) where T: struct, IFormattable
        {
            if (input.HasValue)
            {
                return input.Value.ToString();
            }
            return string.Empty;
        }
    }
}

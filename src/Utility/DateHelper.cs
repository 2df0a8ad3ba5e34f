/*
 * Date helpers built around an int year-month in yyyyMM form, such as 202403 for March 2024.
 * GetYearMonthStartDate turns that int into the first day of the month, and FormatYearMonth,
 * IsYearMonthBetween and YearMonthAdd build on it. ToYearMonth maps a DateTime back to the int.
 * GetYearSpan and DiffMonth measure the gap between two dates, in fractional years and in calendar
 * months.
 */
using System;

namespace Branebex.Common.Utility
{
    public static class DateHelper
    {
        #region FirstDayOfMonth 取得某月的第一天
        /// <summary>
        /// 取得某月的第一天
        /// </summary>
        /// <param name="yearMonth">要取得月份第一天的年月</param>
        /// <returns></returns>
        public static DateTime GetYearMonthStartDate(int yearMonth)
        {
            // Appends "01" and parses exactly, so 202403 becomes "20240301", which is 1 March
            // 2024. A month part such as 13, as in 202413, throws FormatException.
            return DateTime.ParseExact(yearMonth.ToString() + "01", "yyyyMMdd", null);
        }
        #endregion

        #region FormatYearMonth 格式化年月

        /// <summary>
        /// 格式化年月
        /// </summary>
        /// <param name="yearMonth">年月</param>
        /// <param name="formatString">格式</param>
        /// <returns></returns>
        public static string FormatYearMonth(int yearMonth, string formatString)
        {
            return GetYearMonthStartDate(yearMonth).ToString(formatString);
        }
        #endregion

        #region 当前时间是否在时间区间内

        /// <summary>
        /// 当前时间是否在时间区间内
        /// </summary>
        /// <param name="yearMonth">时间</param>
        /// <param name="fromMonth">开始月份</param>
        /// <param name="toMonth">结束月份</param>
        /// <returns></returns>
        public static bool IsYearMonthBetween(int yearMonth, int fromMonth, int toMonth)
        {
            var date = GetYearMonthStartDate(yearMonth);
            // The range is anchored to the current year. When toMonth is before fromMonth it wraps
            // into next year, so 11 to 2 in 2024 spans 1 Nov 2024 to 1 Feb 2025. Both ends are
            // inclusive, and a yearMonth from another year falls outside. Months outside 1–12
            // throw.
            var fromDate = new DateTime(DateTime.Today.Year, fromMonth, 1);
            DateTime toDate;
            if (toMonth >= fromMonth)
            {
                toDate = new DateTime(DateTime.Today.Year, toMonth, 1);
            }
            else
            {
                toDate = new DateTime(DateTime.Today.Year + 1, toMonth, 1);
            }
            return date >= fromDate && date <= toDate;
        }

        #endregion

        #region 获取两个时间跨度年数
        /// <summary>
        /// 获取两个时间跨度年数
        /// </summary>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <returns></returns>
        public static double GetYearSpan(DateTime fromDate, DateTime toDate)
        {
            // Takes the whole-year difference, then adds the days from fromDate's month and day
            // (moved into toDate's year) up to toDate, divided by the length of toDate's year. For
            // example, 2020-03-01 to 2023-09-01 gives 3 + 184/365 ≈ 3.504. The fraction is
            // negative when toDate falls earlier in its year than fromDate does.
            double year = toDate.Year - fromDate.Year;
            var yearDaysCount = DateTime.IsLeapYear(toDate.Year) ? 366 : 365;
            DateTime fromDate2;
            // 29 February is clamped to 28 February when toDate's year is not a leap year, because
            // that date would not exist.
            if (fromDate.Month == 2 && fromDate.Day > DateTime.DaysInMonth(toDate.Year, 2))
            {
                fromDate2 = new DateTime(toDate.Year, 2, DateTime.DaysInMonth(toDate.Year, 2));
            }
            else
            {
                fromDate2 = new DateTime(toDate.Year, fromDate.Month, fromDate.Day);
            }
            year += toDate.Subtract(fromDate2).TotalDays / yearDaysCount;
            return year;
        }
        #endregion

        /// <summary>
        /// 日期加月数
        /// </summary>
        /// <param name="yearMonth"></param>
        /// <param name="addMonths"></param>
        /// <returns></returns>
        public static int YearMonthAdd(int yearMonth, int addMonths)
        {
            // For example, 202411 plus 3 months is 1 Nov 2024 + 3 = Feb 2025, giving 202502. A
            // negative addMonths moves backwards.
            return GetYearMonthStartDate(yearMonth).AddMonths(addMonths).ToYearMonth();
        }
        /// <summary>
        /// 日期加月数
        /// </summary>
        /// <param name="yearMonth"></param>
        /// <param name="addMonths"></param>
        /// <returns></returns>
        public static int? YearMonthAdd(int? yearMonth, int addMonths)
        {
            // A null year-month stays null whatever addMonths is.
            if (yearMonth.HasValue)
            {
                return YearMonthAdd(yearMonth.Value, addMonths);
            }
            return null;
        }
        /// <summary>
        /// 取日期年月
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static int ToYearMonth(this DateTime dateTime)
        {
            // For example, 15 Mar 2024 gives 2024*100 + 3 = 202403, and the day is dropped.
            return dateTime.Year * 100 + dateTime.Month;
        }

        /// <summary>
        /// 相差月数
        /// </summary>
        /// <param name="statrDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public static int DiffMonth(DateTime statrDate, DateTime endDate)
        {
            // Counts month boundaries and ignores days. 31 Jan to 1 Feb gives 1, 1 Jan to 31 Jan
            // gives 0, and the result is negative when endDate is earlier.
            return endDate.Year * 12 + endDate.Month - statrDate.Year * 12 - statrDate.Month;
        }
    }
}

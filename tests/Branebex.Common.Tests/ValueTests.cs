/*
 * Checks small value helpers: year-month integers in yyyyMM form, period bounds on DateTime, enum
 * display names and attribute queries, and reflection creation. It also covers argument guards,
 * exception searching and formatting, color strings, enumerable helpers, input checks and
 * escaping, and assorted Function helpers. Finally it runs GetSpell under a GB2312 locale in a
 * separate process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using Branebex.Common.Utility;
using Xunit;

namespace Branebex.Common.Tests
{
    public class ValueTests
    {
        /// <summary>
        /// High, Low and None take the values 0, 1 and 2. High has only a Display name, Low only a
        /// Description and None neither, which the display-name test relies on.
        /// </summary>
        public enum Level
        {
            [Display(Name = "高")]
            High,
            [Description("低")]
            Low,
            None
        }

        [Fact]
        public void DateHelperWorksOnYearMonths()
        {
            Assert.Equal(new DateTime(2024, 2, 1), DateHelper.GetYearMonthStartDate(202402));
            Assert.Equal("2024-02", DateHelper.FormatYearMonth(202402, "yyyy-MM"));
            // Adding 2 to 202411 rolls the year over to 202501, and a null year-month stays null.
            Assert.Equal(202501, DateHelper.YearMonthAdd(202411, 2));
            Assert.Null(DateHelper.YearMonthAdd((int?)null, 2));
            // Days are ignored: (2025 - 2023) * 12 + (1 - 11) = 14, although the two dates are
            // barely thirteen months apart.
            Assert.Equal(14, DateHelper.DiffMonth(new DateTime(2023, 11, 30), new DateTime(2025, 1, 1)));
            // The dates are 547.5 days apart, which is 1.5 years of 365 days, compared to two
            // decimal places.
            Assert.Equal(1.5, DateHelper.GetYearSpan(new DateTime(2022, 1, 1), new DateTime(2023, 7, 2, 12, 0, 0)), 2);
            // December lies between months 11 and 2, so the range may wrap over the year end. May
            // lies outside 6 to 8.
            Assert.True(DateHelper.IsYearMonthBetween(DateTime.Today.Year * 100 + 12, 11, 2));
            Assert.False(DateHelper.IsYearMonthBetween(DateTime.Today.Year * 100 + 5, 6, 8));
        }

        [Fact]
        public void ValueTypeExGivesPeriodBounds()
        {
            var dt = new DateTime(2024, 5, 17, 10, 20, 30);
            // (2024 - 2023) * 12 + (5 - 1) = 16; the day of the month plays no part.
            Assert.Equal(16, dt.MonthSubstract(new DateTime(2023, 1, 31)));
            Assert.Equal(new DateTime(2024, 5, 17), dt.TheFirstTimeOfToday());
            // End-of-period bounds stop at 23:59:59 with no fraction of a second.
            Assert.Equal(new DateTime(2024, 5, 17, 23, 59, 59), dt.TheLastTimeOfToday());
            Assert.Equal(new DateTime(2024, 5, 1), dt.TheFirstDayOfThisMonth());
            Assert.Equal(new DateTime(2024, 5, 31, 23, 59, 59), dt.TheLastDayOfThisMonth());
            Assert.Equal(new DateTime(2024, 4, 1), dt.TheFirstDayOfThisQuarter());
            Assert.Equal(new DateTime(2024, 6, 30, 23, 59, 59), dt.TheLastDayOfThisQuarter());
            Assert.Equal(new DateTime(2024, 1, 1), dt.TheFirstDayOfThisYear());
            Assert.Equal(new DateTime(2024, 12, 31, 23, 59, 59), dt.TheLastDayOfThisYear());
            Assert.Equal(DateTime.Today.Add(dt.TimeOfDay), dt.TimeToToday());
            Assert.True(DateTime.Now.IsInToday());
            Assert.False(dt.IsInToday());
            Assert.Equal("2024", ((DateTime?)dt).ToStringEx("yyyy"));
            Assert.Equal("", ((DateTime?)null).ToStringEx("yyyy"));
            Assert.Equal("5", ((int?)5).ToStringEx());
            Assert.Equal("", ((int?)null).ToStringEx());
        }

        [Fact]
        public void EnumsAttributesAndReflection()
        {
            Assert.Equal("星期日", WeekHelper.WeekDictionary[0]);
            Assert.Equal(7, WeekHelper.WeekDictionary.Count);
            Assert.Equal("高", Level.High.GetDisplayName());
            Assert.Equal("低", Level.Low.GetDisplayName());
            Assert.Equal("None", Level.None.GetDisplayName());
            // Low | None is 3, which matches no member, so the number itself is shown. Likewise
            // Low | 4 gives 5.
            Assert.Equal("3", (Level.Low | Level.None).GetDisplayName());
            Assert.Equal("5", (Level.Low | (Level)4).GetDisplayName());

            var field = typeof(Level).GetField("Low");
            Assert.True(field.HasAttribute<DescriptionAttribute>());
            // With no attribute types given, the check is false even though the field carries an
            // attribute.
            Assert.False(field.HasAttribute());
            Assert.True(field.HasAnyAttribute(typeof(DisplayAttribute), typeof(DescriptionAttribute)));
            Assert.False(field.HasAllAttribute(typeof(DisplayAttribute), typeof(DescriptionAttribute)));
            Assert.Null(((System.Reflection.MemberInfo)null).GetAttribute<DescriptionAttribute>());

            Assert.IsType<CustomPrincipal>(ReflectionHelper.CreateByFullName("Branebex.Common.CustomPrincipal,Branebex.Common"));
            // An unknown type name yields null rather than an exception.
            Assert.Null(ReflectionHelper.CreateByFullName("NoSuchType"));
        }

        [Fact]
        public void GuardExceptionsAndColors()
        {
            // A non-string value passes. An empty string throws ArgumentNullException carrying the
            // parameter name.
            Guard.ArgumentNotNullOrEmpty(1, "x");
            Assert.Equal("x", Assert.Throws<ArgumentNullException>(() => Guard.ArgumentNotNullOrEmpty("", "x")).ParamName);
            Assert.Throws<ArgumentNullException>(() => Guard.ArgumentNotNullOrEmpty(null, "y"));

            var inner = new InvalidOperationException("inner");
            var ex = new AggregateException(new Exception("outer", inner), new ArgumentException("arg"));
            // The search covers both the aggregate's inner exceptions and each InnerException
            // chain, so it finds the inner exception under outer.
            Assert.Equal(new[] { inner }, ex.FindException<InvalidOperationException>().ToArray());
            Assert.Equal(2, ex.FindException<ArgumentException>().Count() + ex.FindException<InvalidOperationException>().Count());
            var message = new Exception("outer", inner).GetFullExceptionMessage();
            // Each level is written as its message followed by |, with inner levels on a new line
            // indented by a tab.
            Assert.StartsWith("outer|", message);
            Assert.Contains("\n\tinner|", message);

            // Each channel becomes two uppercase hex digits: 10, 11 and 12 give 0A, 0B and 0C.
            Assert.Equal("0A0B0C", Color.FromArgb(10, 11, 12).ToRGBString());
        }

        [Fact]
        public void EnumerableHelpers()
        {
            var seen = new List<string>();
            new[] { "a", "b" }.ForEach(s => seen.Add(s));
            new[] { "c" }.ForEach((s, i) => seen.Add(s + i));
            new[] { "d" }.ForEach<string, int>(s => { seen.Add(s); return 0; });
            Assert.Equal(new[] { "a", "b", "c0", "d" }, seen);
            Assert.Equal("1;2", new[] { 1, 2 }.ToStringEx(";"));
            // Values are sorted and runs of consecutive numbers are joined: 1,2,3,5,7,8 becomes
            // 1-3, 5 and 7-8.
            Assert.Equal(new[] { "1-3", "5", "7-8" }, new[] { 8, 1, 2, 3, 5, 7 }.MergeInt());
            // Nulls are skipped, and the separator between a run's ends can be given.
            Assert.Equal(new[] { "1~2" }, new int?[] { 2, null, 1 }.MergeInt("~"));
            Assert.Empty(new int[0].MergeInt());
        }

        [Fact]
        public void InputChecksAndFormats()
        {
            Assert.True(CheckData.isDataFormal("2024-01-02"));
            // An empty string counts as a valid date.
            Assert.True(CheckData.isDataFormal(""));
            Assert.False(CheckData.isDataFormal("nope"));
            Assert.True(CheckData.isPositiveInt("12"));
            // A leading zero is rejected.
            Assert.False(CheckData.isPositiveInt("012"));

            Assert.Equal("〈b〉’", QueryStringFormat.GetFormatStr("<b>'"));
            Assert.Equal("’\"", QueryStringFormat.GetFormatStrbjq("'\""));
            Assert.Equal("’", QueryStringFormat.GetFormatStrmb("'\""));
            Assert.Equal("'", QueryStringFormat.GetFormatStrbjq_show("’"));
            Assert.Equal("a&nbsp;&nbsp;b<br>", QueryStringFormat.TbToLb("a b\n"));
            Assert.Equal("", QueryStringFormat.GetFormatStr(""));
            // The key matches regardless of case. A missing key or a missing query gives an empty
            // string.
            Assert.Equal("7", new Uri("http://h/p?a=1&ID=7").GetQueryStringByPath("id"));
            Assert.Equal("", new Uri("http://h/p?a=1").GetQueryStringByPath("id"));
            Assert.Equal("", new Uri("http://h/p").GetQueryStringByPath("id"));
            // Empty segments and bare flags are skipped, and the value is split only at its first
            // =. The first matching id wins.
            Assert.Equal("a=b", new Uri("http://h/p?flag&&&id=a=b&id=2").GetQueryStringByPath("id"));

            // Semicolons are removed, and the parentheses and the apostrophe become numeric HTML
            // entities.
            Assert.Equal("ab&#40;1&#41;&#39;", Function.FilterSQLStr("a;b(1)'"));
            Assert.Equal("x", Function.FilterSQLStr("select x"));
            // Keywords are removed regardless of case but only as whole words, so the or inside
            // for survives.
            Assert.Equal("name for my account x", Function.FilterSQLStr("SELECT name for my account or x"));
            Assert.True(Function.IsMobileNo("13812345678"));
            Assert.False(Function.IsMobileNo("12812345678"));
        }

        [Fact]
        public void FunctionHelpers()
        {
            Assert.Equal(32, Function.GetGUID().Length);
            Assert.NotEqual(Function.GetGUID(), Function.GetGUID());
            Assert.NotEqual(Guid.Empty, Function.NewPKGuid());
            // The upper bound is exclusive: 5 gives 0 to 4, and 0 gives 0.
            Assert.InRange(Function.getRandom(0), 0, 0);
            Assert.InRange(Function.getRandom(5), 0, 4);
            Assert.Equal("~/Images/FileTypeIcon/pdf.gif", Function.ShowIcon("pdf"));
            Assert.Equal("~/Images/FileTypeIcon/white.gif", Function.ShowIcon("exe"));
            Assert.Equal("Content/DownFile/202405/a.txt", Function.GetDownFile("a.txt", new DateTime(2024, 5, 1)));
            Assert.Equal("/app", Function.GetSystemRoute());
            Assert.Equal("true", Function.GetIsSSOLogin());
            Assert.Null(Function.GetAIOSMSAccount());
            Assert.Equal(50, Function.GetAttachmentSize());
            Assert.Equal(8, Function.WeekList.Count);
            Assert.True("12".TryParse(out int n) && n == 12);
            Assert.False("x".TryParse(out int _));

            var file = Path.GetTempFileName();
            File.WriteAllText(file, "abc");
            // This is the MD5 of abc in lowercase hex.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Function.GetMD5HashFromFile(file));
            File.Delete(file);
            // A missing file surfaces as a plain Exception whose message starts with the method
            // name.
            Assert.StartsWith("GetMD5HashFromFile() fail", Assert.Throws<Exception>(() => Function.GetMD5HashFromFile(file)).Message);
        }

        [Fact]
        public void GetSpellUnderGb2312()
        {
            var dll = typeof(Function).Assembly.Location;
            // GetSpell runs in a child csharp process. That lets its locale, and so its default
            // text encoding, be set to GB2312 without changing this test process.
            var start = new ProcessStartInfo("csharp", "-r:" + dll + " -e \"print(Branebex.Common.Utility.Function.GetSpell(\\\"中\\\") + Branebex.Common.Utility.Function.GetSpell(\\\"北\\\") + Branebex.Common.Utility.Function.GetSpell(\\\"a\\\"))\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["LC_ALL"] = "zh_CN.GB2312";
            using (var process = Process.Start(start))
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // output pipe.
                var output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                // The expected text holds the upper-case initials of 中 and 北, with ASCII letters
                // left as they are.
                Assert.Equal("ZBa", output);
            }
        }
    }
}

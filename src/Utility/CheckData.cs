/*
 * Validation helpers: one accepts an empty string or any text DateTime.TryParse can read, the
 * other matches positive integers written without leading zeros.
 */
using System;
using System.Text.RegularExpressions;
using System.Web.Security;

using System.Data.SqlClient;
using System.Web;

namespace Branebex.Common.Utility
{
    public class CheckData
    {
        public static bool isDataFormal(string dateText)
        {
            bool isValid = false;
            // Empty text counts as valid, and null throws on Length. Text that parses to
            // DateTime.MinValue itself is reported invalid, because MinValue doubles as the
            // failure marker.
            if (dateText.Length > 0)
            {
                DateTime time = DateTime.MinValue;
                DateTime.TryParse(dateText, out time);
                if (time != DateTime.MinValue)
                {
                    isValid = true;
                }
            }
            else
            {
                isValid = true;
            }
            return isValid;
        }

        //判断是否是正整数
        public static bool isPositiveInt(string Str)
        {
            bool Result = false;
            // "10" matches, while "0", "012", "-5" and "+5" do not. There is no length cap, so
            // values beyond the int range also match.
            string strRegex = "^[1-9]\\d*$";
            RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace;
            if (Regex.IsMatch(Str, strRegex, options)) Result = true;
            else Result = false;
            return Result;
        }
    }
}

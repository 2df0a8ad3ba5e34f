/*
 * Null-tolerant readers that turn an XElement's or XAttribute's text into typed values, with
 * matching overloads for both node kinds. A missing node or empty text maps to null, string.Empty
 * or a list, depending on the method. Text that is present but malformed goes to the framework
 * Parse methods, which throw. The list readers split on a single character, comma by default, and
 * drop empty pieces. What "missing" returns differs by method: strings give empty, the int list
 * gives an empty list, and the string and Guid lists give null for a missing node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Branebex.Common.XML
{
    /// <summary>
    /// XElement拓展
    /// </summary>
    public static class XElementExtensions
    {
        /// <summary>
        /// 获取double类型的值
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static double? GetDoubleValue(this XElement node)
        {
            // XElement.Value joins the text of all descendants, so an element with child elements
            // is parsed from their combined text.
            if (node == null)
                return null;
            // Only truly empty text counts as missing; whitespace such as " " reaches double.Parse
            // and throws FormatException.
            if (string.IsNullOrEmpty(node.Value))
                return null;

            // double.Parse follows the current culture, so under a culture whose decimal separator
            // is a comma, "1.5" is read as 15.
            return double.Parse(node.Value);
        }

        /// <summary>
        /// 获取日期类型的值
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static DateTime? GetDateTimeValue(this XElement node)
        {
            if (node == null)
                return null;
            if (string.IsNullOrEmpty(node.Value))
                return null;

            // DateTime.Parse also follows the current culture, so the day and month order depends
            // on the thread's culture.
            return DateTime.Parse(node.Value);
        }

        /// <summary>
        /// 获取Trim后的字符串值
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static string GetTrimStringValue(this XElement node)
        {
            if (node == null)
                return string.Empty;

            // An existing element's Value is never null (an empty element gives ""), so Trim is
            // reached safely once the null check passes.
            return node.Value.Trim();
        }

        /// <summary>
        /// 获取字符串值
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static string GetStringValue(this XElement node)
        {
            if (node == null)
                return string.Empty;

            return node.Value;
        }

        /// <summary>
        /// 获取一个字符串列表
        /// </summary>
        /// <param name="node"></param>
        /// <param name="splitChar">分割字符</param>
        /// <returns></returns>
        public static List<string> GetStringListValue(this XElement node, char splitChar = ',')
        {
            List<string> items = null;
            if (node != null)
            {
                // With the default comma, "a,,b," gives ["a", "b"]; pieces such as " " are kept
                // untrimmed. A missing node returns null rather than an empty list.
                items = node.Value.Split(new string[] { splitChar.ToString() }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            return items;
        }

        /// <summary>
        /// 获取Decimal类型的值
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static decimal? GetDecimalValue(this XElement node)
        {
            if (node == null || string.IsNullOrEmpty(node.Value))
                return null;

            if (string.IsNullOrEmpty(node.Value))
                return null;

            // decimal.Parse follows the current culture and throws on malformed text.
            return decimal.Parse(node.Value);
        }

        /// <summary>
        /// 获取int类型的值
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static int? GetIntValue(this XElement node)
        {
            if (node == null || string.IsNullOrEmpty(node.Value))
                return null;

            if (string.IsNullOrEmpty(node.Value))
                return null;

            // Text outside the int range throws OverflowException: "2147483648" fails, and so does
            // "1.0", with FormatException.
            return int.Parse(node.Value);
        }


        /// <summary>
        /// 获取Long类型的值
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static long? GetLongValue(this XElement node)
        {
            if (node == null || string.IsNullOrEmpty(node.Value))
                return null;

            if (string.IsNullOrEmpty(node.Value))
                return null;

            // Same as GetIntValue but with the long range, so "2147483648" parses here.
            return long.Parse(node.Value);
        }

        /// <summary>
        /// 获取一个int列表
        /// </summary>
        /// <param name="node"></param>
        /// <param name="splitChar">分割字符</param>
        /// <returns></returns>
        public static List<int> GetIntListValue(this XElement node, char splitChar = ',')
        {
            if (node == null || string.IsNullOrEmpty(node.Value))
                return new List<int>();

            if (string.IsNullOrEmpty(node.Value))
                return new List<int>();

            // int.Parse allows surrounding whitespace, so "1, 2,,3" gives [1, 2, 3]. One bad piece
            // such as "1,x" throws, and no partial list is returned.
            return node.Value.Split(new string[] { splitChar.ToString() }, System.StringSplitOptions.RemoveEmptyEntries).Select(x => int.Parse(x)).ToList();
        }


        /// <summary>
        /// 获取Guid类型的值
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static Guid? GetGuidValue(this XElement node)
        {
            if (node == null || string.IsNullOrEmpty(node.Value))
                return null;

            // Guid.Parse accepts the standard formats, for example with or without hyphens or
            // braces, and throws FormatException otherwise.
            return Guid.Parse(node.Value);
        }

        /// <summary>
        /// 获取一个Guid列表
        /// </summary>
        /// <param name="node"></param>
        /// <param name="splitChar">分割字符</param>
        /// <returns></returns>
        public static List<Guid> GetGuidListValue(this XElement node, char splitChar = ',')
        {
            // Unlike GetIntListValue, missing or empty input gives null here rather than an empty
            // list.
            if (node == null || string.IsNullOrEmpty(node.Value))
                return null;

            return node.Value.Split(new string[] { splitChar.ToString() }, System.StringSplitOptions.RemoveEmptyEntries).Select(x => Guid.Parse(x)).ToList();
        }

        /// <summary>
        /// 获取double类型的值
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static double? GetDoubleValue(this XAttribute node)
        {
            // The XAttribute overloads mirror the XElement ones. An attribute's Value is just its
            // own text, so there are no descendants to join.
            if (node == null)
                return null;
            if (string.IsNullOrEmpty(node.Value))
                return null;

            return double.Parse(node.Value);
        }

        /// <summary>
        /// 获取日期类型的值
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static DateTime? GetDateTimeValue(this XAttribute node)
        {
            if (node == null)
                return null;
            if (string.IsNullOrEmpty(node.Value))
                return null;

            return DateTime.Parse(node.Value);
        }

        /// <summary>
        /// 获取Trim后的字符串值
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static string GetTrimStringValue(this XAttribute node)
        {
            if (node == null)
                return string.Empty;

            // Surrounding whitespace in the attribute text is removed; inner whitespace stays.
            return node.Value.Trim();
        }

        /// <summary>
        /// 获取字符串值
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static string GetStringValue(this XAttribute node)
        {
            if (node == null)
                return string.Empty;

            return node.Value;
        }

        /// <summary>
        /// 获取一个字符串列表
        /// </summary>
        /// <param name="node"></param>
        /// <param name="splitChar">分割字符</param>
        /// <returns></returns>
        public static List<string> GetStringListValue(this XAttribute node, char splitChar = ',')
        {
            List<string> items = null;
            if (node != null)
            {
                // Null for a missing attribute, and an empty list for an attribute with empty
                // text.
                items = node.Value.Split(new string[] { splitChar.ToString() }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            return items;
        }

        /// <summary>
        /// 获取Decimal类型的值
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static decimal? GetDecimalValue(this XAttribute node)
        {
            if (node == null || string.IsNullOrEmpty(node.Value))
                return null;

            if (string.IsNullOrEmpty(node.Value))
                return null;

            // Same culture-dependent parsing as the XElement version.
            return decimal.Parse(node.Value);
        }

        /// <summary>
        /// 获取int类型的值
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static int? GetIntValue(this XAttribute node)
        {
            if (node == null || string.IsNullOrEmpty(node.Value))
                return null;

            if (string.IsNullOrEmpty(node.Value))
                return null;

            // Throws OverflowException for values outside the int range and FormatException for
            // non-integers.
            return int.Parse(node.Value);
        }

        /// <summary>
        /// 获取一个int列表
        /// </summary>
        /// <param name="node"></param>
        /// <param name="splitChar">分割字符</param>
        /// <returns></returns>
        public static List<int> GetIntListValue(this XAttribute node, char splitChar = ',')
        {

            if (node == null || string.IsNullOrEmpty(node.Value))
                return new List<int>();

            if (string.IsNullOrEmpty(node.Value))
                return new List<int>();

            // Same splitting as the XElement version: empty pieces are dropped, and one unparsable
            // piece throws for the whole list.
            return node.Value.Split(new string[] { splitChar.ToString() }, System.StringSplitOptions.RemoveEmptyEntries).Select(x => int.Parse(x)).ToList();
        }


        /// <summary>
        /// 获取Guid类型的值
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static Guid? GetGuidValue(this XAttribute node)
        {
            if (node == null || string.IsNullOrEmpty(node.Value))
                return null;

            // Malformed text throws FormatException; only a missing attribute or empty text gives
            // null.
            return Guid.Parse(node.Value);
        }

        /// <summary>
        /// 获取一个Guid列表
        /// </summary>
        /// <param name="node"></param>
        /// <param name="splitChar">分割字符</param>
        /// <returns></returns>
        public static List<Guid> GetGuidListValue(this XAttribute node, char splitChar = ',')
        {
            if (node == null || string.IsNullOrEmpty(node.Value))
                return null;

            // Returns null for a missing attribute or empty text, unlike the int list, which
            // returns an empty list.
            return node.Value.Split(new string[] { splitChar.ToString() }, System.StringSplitOptions.RemoveEmptyEntries).Select(x => Guid.Parse(x)).ToList();
        }

    }
}

/*
 * String helpers built on plain String.Replace passes, plus one Uri extension that reads a query
 * value. The storage variants swap the ASCII apostrophe for the right single quotation mark ’.
 * GetFormatStr also swaps angle brackets for CJK angle brackets, and GetFormatStrmb also strips
 * double quotes. GetFormatStrbjq_show maps ’ back to the apostrophe, and TbToLb turns newlines and
 * spaces into HTML. GetQueryStringByPath rebuilds a dictionary from the query on every call and
 * returns one value, or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Branebex.Common
{
    public static class QueryStringFormat
    {
        //用于保存字符串到数据库时转化特殊字符串
        public static string GetFormatStr(string AStr)
        {
            // Only the exact empty string takes this early return; a null argument reaches Replace
            // and throws NullReferenceException.
            if ("" == AStr)
                return "";
            AStr = AStr.Replace("<", @"〈");
            AStr = AStr.Replace(">", @"〉");
            AStr = AStr.Replace("'", @"’");
            return AStr;
        }

        //用于保存字符串到数据库时转化特殊字符串
        public static string GetFormatStrbjq(string AStr)
        {
            if ("" == AStr)
                return "";
            //对哦啊句群中的转义字符进行处理！！
            AStr = AStr.Replace("'", @"’");
            return AStr;
        }
        //用于保存字符串到数据库时转化特殊字符串
        public static string GetFormatStrmb(string AStr)
        {
            if ("" == AStr)
                return "";
            //对哦啊句群中的转义字符进行处理！！
            AStr = AStr.Replace("'", @"’");
            AStr = AStr.Replace(@"""", "");
            return AStr;
        }
        //用于把数据库中读出来的转义字符转换为真正的HTML格式！
        public static string GetFormatStrbjq_show(string AStr)
        {
            if ("" == AStr)
                return "";
            AStr = AStr.Replace(@"’", "'");
            return AStr;
        }
        //用于把TextBox中读出的文本输出到Span中执行换行输出
        public static string TbToLb(string AStr)
        {
            if ("" == AStr)
                return "";
            AStr = AStr.Replace("\n", "<br>");
            // Each single space becomes two entities, so "a b" turns into "a&nbsp;&nbsp;b" and "a
            // b" into four entities.
            AStr = AStr.Replace(" ", "&nbsp;&nbsp;");
            return AStr;
        }

        /// <summary>
        /// 获取Uri中的QueryString内容
        /// </summary>
        /// <param name="path"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetQueryStringByPath(this Uri path, string key)
        {
            if (string.IsNullOrEmpty(path.Query))
            {
                return "";
            }
            string keyWord = key.ToLower();
            // Each pair is split at its first '=' only, so "k=a=b" yields the value "a=b", and a
            // pair with no '=' yields an empty value. Segments left empty by "&&" map to the key
            // "".
            var sp = path.Query.TrimStart('?').Split('&').Select(x =>
            {
                if (string.IsNullOrEmpty(x))
                {
                    var v = new List<string>();
                    v.Add("");
                    v.Add("");
                    return v;
                }

                // Keys are trimmed and lower-cased, so lookup ignores case. For a repeated key the
                // first occurrence wins: "?id=1&ID=2" gives "1" for "id". Values come back as they
                // stand in the query, with no URL decoding.
                return x.Split(new[] { '=' }, 2).ToList();
            }).GroupBy(x => x[0].Trim().ToLower()).ToDictionary(x => x.Key, x => x.First().ElementAtOrDefault(1)?.Trim() ?? "");

            string value;
            if (!sp.TryGetValue(keyWord, out value))
            {
                return "";
            }
            return value;
        }
    }
}

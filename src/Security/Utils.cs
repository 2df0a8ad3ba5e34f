/*
 * Text filtering and checks for user input. InputText lowercases and truncates text, then strips
 * HTML tags, entities and a fixed set of SQL-style keywords and symbols. isSqlWord and
 * isscriptword only report whether text contains an entry from the sqlwords or scriptwords list,
 * and both lists are rebuilt on every call. Chr produces single-character strings for the script
 * list through ASCIIEncoding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Branebex.Common.Security
{
    internal class Utils
    {
        /// <summary>
        /// 过滤输入信息,防止XSS,CSRF攻击
        /// 自动过滤SQL输入关键字，过滤HTML,设置输入长度
        /// </summary>
        /// <param name="text">输入文本</param>
        /// <param name="maxlength">输入长度</param>
        /// <returns>安全的文本</returns>
        public static string InputText(string text, int maxlength)
        {
            //限制长度
            text = text == null ? string.Empty : text.ToLower().Trim();
            // After lowercasing and trimming, null or blank input returns an empty string.
            if (text == null || text.Length == 0) return string.Empty;
            // Truncation happens before the cleanup, so the result can be shorter than maxlength;
            // a negative maxlength makes Substring throw ArgumentOutOfRangeException for any
            // non-empty text.
            if (text.Length > maxlength) text = text.Substring(0, maxlength);

            //去除所有多余空格
            text = Regex.Replace(text, @"[\s]{2,}", " ");
            //将 <br><p> 转换成 \n
            text = Regex.Replace(text, @"(<[b|B][r|R]/*>)+|(<[p|P](.|\n)*?>)", "\n");
            //取出所有&nbsp;
            text = Regex.Replace(text, @"(\s*&[n|N][b|B][s|S][p|P];\s*)+", " ");

            //过滤所有 html 标记  
            text = Regex.Replace(text, @"<(.|\n)*?>", string.Empty);

            //删除与数据库相关词句  
            // Removal repeats until nothing changes, so a keyword rebuilt by a removal is removed too.
            string removed;
            // Example: "s<elect x" loses "<" in the first pass, giving "select x"; the second pass
            // removes "select ", leaving "x"; the third pass changes nothing and ends the loop.
            do
            {
                removed = text;
                // The text is already lowercase here, so lowercase patterns cover any original
                // casing.
                text = Regex.Replace(text, @"=", "");
                text = Regex.Replace(text, @"%", "");
                text = Regex.Replace(text, @"'", "");
                // Each keyword must start at a word boundary and be followed by one space, so
                // "color x" and "selected" are left alone while "or x" becomes "x".
                text = Regex.Replace(text, @"\bselect ", "");
                text = Regex.Replace(text, @"\binsert ", "");
                text = Regex.Replace(text, @"\bdelete ", "");
                text = Regex.Replace(text, @"\bor ", "");
                text = Regex.Replace(text, @"-- ", "");
                text = Regex.Replace(text, @"\band ", "");
                text = Regex.Replace(text, @"\bwhere ", "");
                text = Regex.Replace(text, @"\bupdate ", "");
                text = Regex.Replace(text, @"\bscript ", "");
                text = Regex.Replace(text, @"\biframe ", "");
                text = Regex.Replace(text, @"\bmaster ", "");
                text = Regex.Replace(text, @"\bexec ", "");
                text = Regex.Replace(text, @"<", "");
                text = Regex.Replace(text, @">", "");
                text = Regex.Replace(text, "\r\n", "");
            } while (text != removed);
            return text;
        }

        /// <summary>
        /// 脚本词黑名单列表.
        /// </summary>
        /// <returns>脚本词黑名单.</returns>
        public static List<string> scriptwords()
        {
            // A new list is built on every call, so a caller may change the returned list without
            // affecting later results.
            List<string> loWords = new List<string>();
            loWords.Add("|");
            loWords.Add("&");
            loWords.Add(";");
            loWords.Add("$");
            loWords.Add("%");
            loWords.Add("@");
            loWords.Add(Chr(34)); //"
            loWords.Add("'");
            loWords.Add(("\\" + Chr(34)));
            loWords.Add("<");
            loWords.Add(">");
            loWords.Add("(");
            loWords.Add(")");
            loWords.Add("+");
            loWords.Add(Chr(13));
            loWords.Add(Chr(10));
            loWords.Add(",");
            loWords.Add("\\");
            return loWords;
        }

        /// <summary>
        /// 生成chr.
        /// </summary>
        /// <param name="asciiCode">ASCII代码值.</param>
        /// <returns>生成的字符串.</returns>
        public static string Chr(int asciiCode)
        {
            // Codes outside 0 to 255 return an empty string; a code in range is decoded as a
            // single byte with ASCIIEncoding.
            if (asciiCode >= 0 && asciiCode <= 255)
            {
                ASCIIEncoding objASCIIEncoding = new ASCIIEncoding();
                byte[] byteArray = new byte[] { (byte)asciiCode };
                string strCharacter = objASCIIEncoding.GetString(byteArray);
                return strCharacter;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 取得SQL词黑名单列表.
        /// </summary>
        /// <returns>返回SQL词黑名单.</returns>
        public static List<string> sqlwords()
        {
            //请参考MSSQL 2005的保留关键词
            List<string> lsWords = new List<string>();
            lsWords.Add("select ");
            lsWords.Add("insert ");
            lsWords.Add("delete ");
            lsWords.Add("or ");
            lsWords.Add("exec ");
            lsWords.Add("-- ");
            lsWords.Add("and ");
            lsWords.Add("where ");
            lsWords.Add("update ");
            lsWords.Add("master ");
            lsWords.Add("script ");
            lsWords.Add("iframe ");
            lsWords.Add("declare ");
            lsWords.Add("char(");
            lsWords.Add("javascript:");
            lsWords.Add("truncate ");
            lsWords.Add("script>");
            lsWords.Add("/**/");
            return lsWords;
        }

        /// <summary>
        /// 检测文本中是否含有SQL关键词.
        /// </summary>
        /// <param name="text">要检测的文本</param>
        /// <returns>true or false</returns>
        public static bool isSqlWord(string text)
        {
            bool loFlag = false;
            // Returns true at the first entry found anywhere in the lowercased text, even inside
            // longer words, so "deselect x" is flagged for "select "; a null text throws
            // NullReferenceException.
            foreach (string word in sqlwords())
            {
                if (text.ToLower().Contains(word))
                {
                    loFlag = true;
                    break;
                }
            }
            return loFlag;
        }

        /// <summary>
        /// 检测文本中是否脚本关键词.
        /// </summary>
        /// <param name="text">要检测的文本.</param>
        /// <returns>True 或 false.</returns>
        public static bool isscriptword(string text)
        {
            bool loFlag = false;
            foreach (string word in scriptwords())
            {
                // Matching is a case-sensitive substring search with no lowercasing; "a,b" is
                // flagged because of the comma entry.
                if (text.Contains(word))
                {
                    loFlag = true;
                    break;
                }
            }

            return loFlag;
        }

    }

}

/*
 * Two string helpers: an MD5 digest of UTF-8 text as lowercase hex, and a virtual-path mapping
 * that only forwards to HttpHelper.MapPath.
 */
using System.Security.Cryptography;
using System.Text;

namespace Branebex.Common.Utility
{
    /// <summary>
    /// 字符串扩展
    /// </summary>
    public static class StringEx
    {
        /// <summary>
        /// 返回UTF-8文本的MD5值（32位小写十六进制）
        /// </summary>
        public static string MD5(string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                var sb = new StringBuilder();
                foreach (var b in hash)
                {
                    // "x2" gives two digits per byte, a zero byte becoming "00", so the 16-byte
                    // hash always yields 32 characters. Null text throws from GetBytes.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// 把虚拟路径（如 ~/upload/a.txt）映射成网站根目录下的物理路径
        /// </summary>
        public static string MapPath(this string url)
        {
            return HttpHelper.MapPath(url);
        }
    }
}

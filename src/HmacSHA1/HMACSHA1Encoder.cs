/*
 * Produces an HMAC-SHA1 of the UTF-8 text keyed by the UTF-8 key, and returns the digest
 * Base64-encoded.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Branebex.Common.HmacSHA1
{
    /// <summary>
    /// 采用HMACSHA1方式来加密字符串
    /// </summary>
    public class HMACSHA1Encoder
    {
        /// <summary>
        /// 采用HMACSHA1方式来加密字符串,秘钥为UTF8编码
        /// </summary>
        /// <param name="key">秘钥为UTF8编码</param>
        /// <param name="text">待加密的文字</param>
        /// <returns></returns>
        public static string Encode(string key, string text)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            byte[] textBytes = Encoding.UTF8.GetBytes(text);
            HMACSHA1 hmacsha1 = new HMACSHA1(keyBytes);
            hmacsha1.Initialize();
            // Twenty digest bytes always give 28 Base64 characters, ending in one = pad.
            return Convert.ToBase64String(hmacsha1.ComputeHash(textBytes));
        }

    }
}

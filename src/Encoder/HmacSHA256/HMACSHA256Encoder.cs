/*
 * Computes an HMAC-SHA256 over the UTF-8 bytes of text, keyed by the UTF-8 bytes of key, and
 * renders the 32-byte digest through ToHexString as lowercase hexadecimal.
 */
using System.Security.Cryptography;
using System.Text;

namespace Branebex.Common.Encoder.HmacSHA256
{
    /// <summary>
    /// 采用HMACSHA256方式来加密字符串
    /// </summary>
    public class HMACSHA256Encoder
    {
        /// <summary>
        /// 采用HMACSHA256方式来加密字符串,秘钥为UTF8编码
        /// </summary>
        /// <param name="key">秘钥为UTF8编码</param>
        /// <param name="text">待加密的文字</param>
        /// <returns></returns>
        public static string Encode(string key, string text)
        {
            string result;

            byte[] keyBytes = Encoding.UTF8.GetBytes(key);

            using (HMACSHA256 encoder = new HMACSHA256(keyBytes))
            {

                byte[] messageBytes = Encoding.UTF8.GetBytes(text);

                byte[] hashMessage = encoder.ComputeHash(messageBytes);

                // A 32-byte digest becomes a 64-character string.
                result = HMACSHA256Encoder.ToHexString(hashMessage);
            }
            return result;

        }

        /// <summary>
        /// byte数组转换为十六进制字符串
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public static string ToHexString(byte[] array)
        {
            // Reserves exactly two characters per byte, which is the final length.
            var hex = new StringBuilder(array.Length * 2);
            foreach (byte b in array)
            {
                // x2 pads every byte to two lowercase digits, so 10 becomes 0a and 255 becomes ff;
                // without padding the digits of neighbouring bytes could not be told apart.
                hex.AppendFormat("{0:x2}", b);
            }
            return hex.ToString();
        }
    }
}

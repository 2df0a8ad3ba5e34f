/*
 * Converts strings to and from Base64 DES ciphertext. EncryptDES UTF-8-encodes the text, encrypts
 * it through a CryptoStream into memory and Base64-encodes the result, and DecryptDES reverses
 * those steps. Both take the key from the first eight characters of the passed key and the IV from
 * the shared static Keys field, so text decrypts only with the same key prefix and the same Keys
 * bytes. A decryption failure returns the input unchanged, while an encryption failure propagates.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Branebex.Common
{
    public class AES
    {
        /// <summary>
        /// DES解密
        /// </summary>
        /// <param name="decryptString">密文</param>
        /// <param name="decryptKey">密钥</param>
        /// <returns>返回解密的明文,出错返回原始密文</returns>
        public static string DecryptDES(string decryptString, string decryptKey)
        {
            try
            {
                // A key shorter than eight characters makes Substring throw, which lands in the
                // catch and returns the input. DES needs an 8-byte key, so the eight characters
                // must each encode to one UTF-8 byte.
                byte[] rgbKey = Encoding.UTF8.GetBytes(decryptKey.Substring(0, 8));
                byte[] rgbIV = Keys;
                byte[] inputByteArray = Convert.FromBase64String(decryptString);
                DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                // Padding is checked when the final block is flushed, so a wrong key or altered
                // input can throw here rather than at Write.
                cStream.FlushFinalBlock();
                return Encoding.UTF8.GetString(mStream.ToArray());
            }
            catch { return decryptString; }
        }
        /// <summary>
        /// DES加密
        /// </summary>
        /// <param name="encryptString">明文</param>
        /// <param name="encryptKey">密钥</param>
        /// <returns>返回加密后的密文,出错抛出异常</returns>
        public static string EncryptDES(string encryptString, string encryptKey)
        {
            try
            {
                // Same eight-character rule as DecryptDES, but a short key here throws to the
                // caller.
                byte[] rgbKey = Encoding.UTF8.GetBytes(encryptKey.Substring(0, 8)); //密钥只能为8位
                byte[] rgbIV = Keys; //密钥只能为8位

                //对明文进行编码
                byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
                //声明 对称算法 加密实例对象
                DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                //CryptoStream :使用给定的密钥和初始化向量对要写入此流的数据进行加密。
                CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                return Convert.ToBase64String(mStream.ToArray());
            }
            catch { throw; }
        }

        /// <summary>
        /// IV shared by both methods; encryption and decryption must use the same bytes.
        /// </summary>
        private static byte[] Keys = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    }
}

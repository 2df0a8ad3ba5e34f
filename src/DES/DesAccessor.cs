/*
 * Encrypts UTF-8 text with DES in ECB mode with PKCS7 padding and returns Base64, and reverses
 * that; Decrypt returns an empty string on failure. DeDesToken builds key bytes from a timestamp
 * and passes the token to Decrypt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Branebex.Common.DES
{
    public class DesAccessor : IDesAccessor
    {
        public string Encrypt(string encryptString,byte[] key,byte[] iv)
        {
            byte[] inputBytes = Encoding.UTF8.GetBytes(encryptString);
            using var dCSP = new DESCryptoServiceProvider();
            // In ECB mode each 8-byte block is encrypted on its own, so the iv bytes do not change
            // the output.
            dCSP.Mode = CipherMode.ECB;
            dCSP.Padding = PaddingMode.PKCS7;
            using MemoryStream mStream = new MemoryStream();
            using CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(key, iv), CryptoStreamMode.Write);
            cStream.Write(inputBytes, 0, inputBytes.Length);
            // Writes the last padded block; without this the final partial block never reaches
            // mStream.
            cStream.FlushFinalBlock();
            return Convert.ToBase64String(mStream.ToArray());
        }

        public string Decrypt(string decryptString, byte[] key, byte[] iv)
        {
            try
            {
                byte[] inputBytes = Convert.FromBase64String(decryptString);
                using var dCSP = new DESCryptoServiceProvider();
                dCSP.Mode = CipherMode.ECB;
                dCSP.Padding = PaddingMode.PKCS7;
                using MemoryStream mStream = new MemoryStream();
                using CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateDecryptor(key, iv), CryptoStreamMode.Write);
                cStream.Write(inputBytes, 0, inputBytes.Length);
                cStream.FlushFinalBlock();
                return Encoding.UTF8.GetString(mStream.ToArray());
            }
            catch
            {
                // Any failure, such as malformed Base64, a key of the wrong length or bad padding,
                // yields an empty string rather than an exception.
                return "";
            }
        }

        public string DeDesToken(DesModel desModel)
        {
            string FORMAT = "MMmmHHss";
            byte[] KEY_64 = System.Text.Encoding.UTF8.GetBytes("00000000");
            // A time with month 03, minute 07, hour 14 and second 09 formats to 03071409, eight
            // ASCII digits giving the eight bytes DES needs; these bytes are passed as Decrypt's
            // key argument.
            byte[] IV = System.Text.Encoding.UTF8.GetBytes(desModel.tm.ToString(FORMAT));//IV初始化向量

            return Decrypt(desModel.token, IV, KEY_64);
        }
    }
}

/*
 * Produces numeric verification codes. CreateRandomNum draws digits from a cryptographic
 * generator, and CreateValidateGraphic draws them onto a small noisy JPEG. GetCode combines the
 * two, returning the image as Base64 and the digits only after Utility.StringEx.MD5, so the plain
 * code is not returned.
 */
using System;
using System.DrawingCore;
using System.DrawingCore.Drawing2D;
using System.DrawingCore.Imaging;
using System.IO;
using System.Security.Cryptography;

namespace Branebex.Common
{
    /// <summary>
    /// 验证码帮助类
    /// </summary>
    public class VerifyCodeHelper
    {
        /// <summary>
        /// 创建随机数
        /// </summary>
        /// <returns></returns>
        public static string CreateRandomNum(int length = 5)
        {

            string num = "";
            // Each digit is uniform over 0–9, since the upper bound is exclusive. Leading zeros
            // are kept, as in "04710", and a length of zero or less yields an empty string.
            for (int i = 0; i < length; i++)
            {
                num += (RandomNumberGenerator.GetInt32(0, 10)).ToString();
            }
            return num;
        }

        /// <summary>
        /// 根据随机数产生图片
        /// </summary>
        /// <returns></returns>
        public static byte[] CreateValidateGraphic(string vcode)
        {
            // The width is 12 pixels per character, rounded up, and the height is fixed at 25. For
            // example, 5 digits give a 60×25 image.
            Bitmap image = new Bitmap(Convert.ToInt32(Math.Ceiling(vcode.Length * 12.0)), 25);
            Graphics g = Graphics.FromImage(image);
            try
            {
                // The noise uses System.Random. Only the digits come from the cryptographic
                // generator.
                Random random = new Random();
                g.Clear(Color.White);
                // The 25 silver lines are drawn before the text so the digits sit on top of them.
                for (int i = 0; i < 25; i++)
                {
                    int x1 = random.Next(image.Width);
                    int x2 = random.Next(image.Width);
                    int y1 = random.Next(image.Height);
                    int y2 = random.Next(image.Height);
                    g.DrawLine(new Pen(Color.Silver), x1, y1, x2, y2);
                }
                Font font = new Font("Arial", 12f, FontStyle.Bold | FontStyle.Italic);
                LinearGradientBrush brush = new LinearGradientBrush(new Rectangle(0, 0, image.Width, image.Height),
                Color.Blue, Color.DarkRed, 1.2f, true);
                g.DrawString(vcode, font, brush, 3f, 2f);
                //画图片的前景干扰点
                for (int i = 0; i < 100; i++)
                {
                    // The 100 dots are drawn after the text so they also cover it. random.Next()
                    // is never negative, so the alpha byte of each ARGB colour stays at or below
                    // 127.
                    int x = random.Next(image.Width);
                    int y = random.Next(image.Height);
                    image.SetPixel(x, y, Color.FromArgb(random.Next()));
                }
                //画图片的边框线
                g.DrawRectangle(new Pen(Color.Silver), 0, 0, image.Width - 1, image.Height - 1);


                MemoryStream ms = new MemoryStream();

                image.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
            finally
            {
                // Runs on both success and failure, so the graphics context and bitmap are
                // released either way.
                g.Dispose();
                image.Dispose();

            }
        }

        /// <summary>
        /// 根据长度获取验证码
        /// </summary>
        public static VerifyCode GetCode(int length = 5)
        {
            //生成随机数
            string vcode = CreateRandomNum(length);

            byte[] b = CreateValidateGraphic(vcode);
            string codeBase64 = Convert.ToBase64String(b);


            // Only the hashed value goes back in Code, so a check must hash the user's input the
            // same way.
            return new VerifyCode { Code = Utility.StringEx.MD5(vcode), CodeBase64 = codeBase64 };
        }
    }
    /// <summary>
    /// 验证码
    /// </summary>
    public class VerifyCode
    {
        /// <summary>
        /// 验证码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 验证码图片
        /// </summary>
        public string CodeBase64 { get; set; }
    }
}

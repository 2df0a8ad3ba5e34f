/*
 * Formats a Color's red, green and blue bytes as uppercase hex, each padded to two digits, and
 * drops alpha. For example, RGB(10, 255, 0) gives "0AFF00".
 */
using System.Drawing;

namespace Branebex.Common.Utility
{
    /// <summary>
    /// 颜色拓展方法
    /// </summary>
    public static class ColorHelper
    {
        /// <summary>
        /// 将颜色输出成16进制的RGB颜色字符串
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public static string ToRGBString(this Color color)
        {
            string strColor = string.Format("{0:X}", color.R).PadLeft(2, '0') +
                string.Format("{0:X}", color.G).PadLeft(2, '0') +
                string.Format("{0:X}", color.B).PadLeft(2, '0');

            return strColor;
        }
    }
}

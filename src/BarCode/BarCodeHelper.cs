/*
 * Static checks used around barcode encoding: digit tests on whole strings or fixed-length chunks,
 * an 11-digit check-digit calculation, and a helper that throws a BarCodeException tagged with its
 * barcode type.
 */
using System;

namespace Branebex.Common.BarCode
{
    /// <summary>
    /// 条码工具类
    /// </summary>
    public class BarCodeHelper
    {
        /// <summary>
        /// 检查一个字符是否是数字
        /// </summary>
        /// <param name="input">被检查的字符串</param>
        /// <returns>是否为数字</returns>
        public static bool IsNumberic(string input)
        {
            int result = 0;           
            // A string that Int32.TryParse accepts, such as " 42" or "-7", counts as numeric even
            // though it holds non-digits; otherwise every character must pass Char.IsDigit, so an
            // empty string returns true.
            if (!Int32.TryParse(input, out result))
            {
                foreach (var item in input)
                {
                    if (!Char.IsDigit(item))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 检查数字串是否为纯数字类型
        /// </summary>
        /// <param name="rawData">原始数据串</param>
        /// <param name="strLength">每个数字串的数串长度之和</param>
        /// <returns>是否为纯数字串</returns>
        public static bool CheckNumericOnly(string rawData, int strLength)
        {
            string sLeft = rawData;
            // The array size is the length divided by strLength, rounded up: "12345" with
            // strLength 2 gives 3 chunks, "12", "34" and "5". A strLength of 0 throws on the
            // division.
            string[] nArray = new string[rawData.Length / strLength + ((rawData.Length % strLength == 0) ? 0 : 1)]; //计算变换数组的大小 
            int nCount = 0;
            while (nCount < nArray.Length)
            {
                if (sLeft.Length >= strLength)
                {
                    nArray[nCount++] = sLeft.Substring(0, strLength); //变换原理：将原条码按strLength位分割成一段 
                    sLeft = sLeft.Substring(strLength);
                }
                else
                    nArray[nCount++] = sLeft.Substring(0);
            }

            foreach (var item in nArray)
            {
                long tempValue = 0;
                // Each chunk must fit in a long, so a chunk with too many digits fails as
                // non-numeric.
                if (!long.TryParse(item, out tempValue))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 条码校准
        /// </summary>
        /// <param name="rawData">完整的将被编码的条码</param>
        private void CheckDigit(ref string rawData)
        {
            if (rawData.Length == 0)
            {
                throw new ArgumentNullException("参数:rawData不能为空");
            }
            try
            {
                // Only the first 11 characters are used. A shorter input throws from Substring,
                // and the FormatException handler does not catch that.
                string tempRawData = rawData.Substring(0, 11);
                int iSum = 0;
                int iEan = 0;
                int iCheck = 0;
                for (int i = 0; i < tempRawData.Length; i++)
                {
                    // Even positions weigh 3 and odd positions weigh 1: for "12345678901" that is
                    // (1+3+5+7+9+1)*3 = 78, plus 2+4+6+8+0 = 20, for a total of 98.
                    if ((i % 2) == 0)
                        iEan += int.Parse(tempRawData.Substring(i, 1)) * 3;
                    else
                        iSum += int.Parse(tempRawData.Substring(i, 1));
                }
                int tempSum = iEan + iSum;
                iCheck = tempSum % 10;
                // 98 % 10 = 8 gives check digit 2; a remainder of 0 would give 10, which is mapped
                // back to 0 below.
                iCheck = 10 - iCheck;
                if (iCheck == 10)//条码是一个0~9的数字
                    iCheck = 0;
                rawData = tempRawData + iCheck.ToString()[0];
            }
            catch (FormatException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 抛出条码异常
        /// </summary>
        /// <param name="message">异常消息</param>
        /// <param name="type">条码类型</param>
        public static void ThrowBarCodeException(string message, BarCodeType type)
        {
            BarCodeException ex = new BarCodeException(message);
            ex.BarCodeType = type;
            throw ex;
        }
    }
}

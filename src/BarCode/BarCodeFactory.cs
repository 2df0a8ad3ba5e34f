/*
 * Maps a barcode type to a configured Code128 encoder. The plain Code128 value uses the encoder's
 * one-argument constructor, and the A, B and C values force the matching Code128Type subset.
 */
using System;

namespace Branebex.Common.BarCode
{
    /// <summary>
    /// 条码创建工厂
    /// </summary>
    public class BarCodeFactory
    {
        /// <summary>
        /// 创建具体的条码
        /// </summary>
        /// <param name="type">条码类型</param>
        /// <param name="rawData">原始数据</param>
        /// <returns>条码</returns>
        public static BarCodeBase CreateBarCard(BarCodeType type, string rawData)
        {
            BarCodeBase encodedBarCode = null;
            switch (type)
            {
                case BarCodeType.Code128:
                    encodedBarCode = new Code128(rawData);
                    break;
                case BarCodeType.Code128A:
                    encodedBarCode = new Code128(rawData, Code128Type.A);
                    break;
                case BarCodeType.Code128B:
                    encodedBarCode = new Code128(rawData, Code128Type.B);
                    break;
                case BarCodeType.Code128C:
                    encodedBarCode = new Code128(rawData, Code128Type.C);
                    break;
                // Any other type value fails with a plain Exception, not a BarCodeException, so
                // callers that catch only BarCodeException will not see it.
                default:
                    throw new Exception("未知");
            }
            return encodedBarCode;
        }   
    }
}

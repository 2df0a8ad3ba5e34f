/*
 * Application exception for barcode failures that can carry the barcode type involved;
 * BarCodeHelper.ThrowBarCodeException sets that type before it throws.
 */
using System;

namespace Branebex.Common.BarCode
{
    /// <summary>
    /// 条码异常
    /// </summary>
    public class BarCodeException : ApplicationException
    {
        /// <summary>
        /// Keeps its default value unless a caller assigns the property.
        /// </summary>
        private BarCodeType barCodeType;

        public BarCodeType BarCodeType
        {
            get { return barCodeType; }
            set { barCodeType = value; }
        }
        public BarCodeException()
        {
        }
        public BarCodeException(string message)
            : base(message)
        {
        }
        public BarCodeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

    }
}

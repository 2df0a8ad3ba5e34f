/*
 * Abstract base for barcode encoders: a subclass stores its input in rawData and implements
 * EncodeCode, and callers read the result through EncodeValue, which calls EncodeCode again on
 * every read.
 */
using System;

namespace Branebex.Common.BarCode
{
    /// <summary>
    /// 条码编码基类
    /// </summary>
    public abstract class BarCodeBase
    {
        /// <summary>
        /// 原始数据
        /// </summary>
        protected string rawData;

        /// <summary>
        /// 获得原始条码值
        /// </summary>
        public string RawData
        {
            get
            {
                return rawData;
            }
        }
        /// <summary>
        /// Runs afresh on each EncodeValue read, because nothing here caches the encoded string.
        /// </summary>
        public abstract String EncodeCode();

        /// <summary>
        /// 获得编码后的条码值
        /// </summary>
        public string EncodeValue
        {
            get
            {
                try
                {
                    return EncodeCode();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// 初始化条码编码
        /// </summary>
        protected virtual void InitCode() { }
    }
}

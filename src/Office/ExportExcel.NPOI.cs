using System;
using NPOI.SS.UserModel;

namespace Branebex.Common.Office
{
    /// <summary>
    /// NPOI 单元格样式
    /// </summary>
    [Obsolete]
    public class NpoiCellStyle
    {
        /// <summary>
        /// 行号
        /// </summary>
        public int RowIndex;

        /// <summary>
        /// 列号
        /// </summary>
        public int ColIndex;

        /// <summary>
        /// 单元格样式
        /// </summary>
        public ICellStyle cellStyle;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="aColIndex"></param>
        /// <param name="aRowIndex"></param>
        /// <param name="aCellStyle"></param>
        public NpoiCellStyle(int aColIndex, int aRowIndex, ICellStyle aCellStyle)
        {
            this.RowIndex = aRowIndex;
            this.ColIndex = aColIndex;
            this.cellStyle = aCellStyle;
        }
    }
}

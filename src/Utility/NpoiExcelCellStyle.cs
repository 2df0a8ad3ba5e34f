using System;
using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Branebex.Common.Utility
{
    /// <summary>
    /// Excel单元格样式。
    /// </summary>
    public class NpoiExcelCellStyle
    {
        /// <summary>
        /// 获取或设置要设置样式的列（基于0）。 
        /// </summary>
        public int ColumnIndex { get; set; }

        /// <summary>
        /// 获取或设置要设置样式的行（基于0）。 
        /// </summary>
        public int RowIndex { get; set; }

        /// <summary>
        /// 获取或设置设置样式的方法。 
        /// </summary>
        public Func<IWorkbook, HSSFCellStyle> StyleFunc { get; set; }

    }
}

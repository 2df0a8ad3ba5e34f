using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;

namespace Branebex.Common.Office
{
    /// <summary>
    /// StyleFunc returns an HSSFCellStyle, so this targets .xls (HSSF) workbooks; build the style
    /// from the workbook passed in.
    /// </summary>
    public class NpoiExcelCellStyle
    {
        public int ColumnIndex { get; set; }
        public int RowIndex { get; set; }
        /// <summary>
        /// 样式，如<code>_npoiExcel.SetCellStyle(0, 1, r3 =&gt; r3.SetFont(r3.CreateFont().SetBold(true)));</code>
        /// <para>等同于<code>_npoiExcel.SetCellStyle(ColumnIndex, RowIndex, r3 =&gt; r3.SetFont(r3.CreateFont().SetBold(true)));</code></para>
        /// </summary>
        public Func<IWorkbook, HSSFCellStyle> StyleFunc { get; set; }
    }
}

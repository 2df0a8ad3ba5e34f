using System;
using System.Collections.Generic;
using System.IO;
using Aspose.Cells;

namespace Branebex.Common.Office
{
    /// <summary>
    /// 页眉页脚格式化器
    /// </summary>
    public class HeaderAndFooterFormater
    {
        /// <summary>
        /// The header or footer part that this formatter applies to.
        /// </summary>
        public HeaderAndFooterSection Section { get; set; } //页眉页脚格式化的部分

        /// <summary>
        /// Receives the part's text and returns the text to write.
        /// </summary>
        public Func<string, string> Formater { get; set; } //页眉页脚格式化设置
    }

    /// <summary>
    /// 插入列定义
    /// </summary>
    public class InsertColumnItem
    {
        /// <summary>
        /// 列号
        /// </summary>
        public int ColumnIndex { get; set; }

        /// <summary>
        /// 插入数量
        /// 正数向左位移，如插入一列数为1，存在则右位移
        /// 负数向右位移，如插入一列数为-1，存在则左位移
        /// </summary>
        public int InsertCount { get; set; }
    }

    /// <summary>
    /// 单元格定义
    /// </summary>
    public class AsposeCellItem : CellItem
    {
        /// <summary>
        /// 单元格样式设置
        /// </summary>
        public Func<Workbook, Style> Style { get; set; }
    }

    /// <summary>
    /// 列表定义
    /// </summary>
    public class AsposeListItem : ListItem
    {
        /// <summary>
        /// Lists start empty so callers can add to them without a null check. Rows are inserted by
        /// default.
        /// </summary>
        public AsposeListItem()
        {
            StyleList = new List<AsposeExcelCellStyle>();
            MergeList = new List<CellArea>();
            this.IsInsertRow = true;
        }

        /// <summary>
        /// 基于模板的列表是需要插入行的，如果此选项为false则使用原来存在的行而不插入
        /// </summary>
        public bool IsInsertRow { get; set; }

        /// <summary>
        /// 自动行高的具体设置
        /// </summary>
        public Dictionary<int?, int?> AutoHeightRowAndPx { get; set; }

        /// <summary>
        /// 列表指定行的样式
        /// </summary>
        public List<AsposeExcelCellStyle> StyleList { get; set; }


        /// <summary>
        /// 需要合并的列表
        /// </summary>
        public List<CellArea> MergeList { get; set; }
    }

    /// <summary>
    /// 页面定义
    /// </summary>
    public class AsposePageItem : PageItem
    {
        /// <summary>
        /// Every list starts empty so callers can add to them without a null check.
        /// </summary>
        public AsposePageItem()
        {
            MergeList = new List<CellArea>();
            InsertColumnItemList = new List<InsertColumnItem>();
            HeaderFormaterList = new List<HeaderAndFooterFormater>();
            FooterFormaterList = new List<HeaderAndFooterFormater>();
            ColumnSequenceList = new List<AsposePageColumnSequence>();
            FormularList = new List<AsposeCellItem>();
        }

        /// <summary>
        /// 列插入定义列表
        /// </summary>
        public List<InsertColumnItem> InsertColumnItemList { get; set; }

        /// <summary>
        /// 需要合并的定义列表
        /// </summary>
        public List<CellArea> MergeList { get; set; }

        /// <summary>
        /// Excel页眉
        /// </summary>
        public List<HeaderAndFooterFormater> HeaderFormaterList { get; set; }

        /// <summary>
        /// Excel页脚
        /// </summary>
        public List<HeaderAndFooterFormater> FooterFormaterList { get; set; }

        /// <summary>
        /// 列的序列号顺序列表
        /// </summary>
        public List<AsposePageColumnSequence> ColumnSequenceList { get; set; }

        /// <summary>
        /// 公式列表
        /// </summary>
        public List<AsposeCellItem> FormularList { get; set; }
    }

    /// <summary>
    /// 列的序列好顺序
    /// </summary>
    public class AsposePageColumnSequence
    {
        /// <summary>
        /// 列名称 ，如：A，B，AB等
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// 序列号排列
        /// </summary>
        public List<string> SequenceList { get; set; }
    }

    /// <summary>
    /// 导出样式
    /// </summary>
    public class AsposeCellStyle
    {
        /// <summary>
        /// 行号 - 从0开始
        /// </summary>
        public int? RowIndex;

        /// <summary>
        /// 列号 - 从0开始
        /// </summary>
        public int? ColIndex;

        /// <summary>
        /// 单元格样式
        /// </summary>
        public Style cellStyle;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="aColIndex"></param>
        /// <param name="aRowIndex"></param>
        /// <param name="aCellStyle"></param>
        public AsposeCellStyle(int aColIndex, int aRowIndex, Style aCellStyle)
        {
            // Both fields are nullable, but this constructor always sets them.
            this.RowIndex = aRowIndex;
            this.ColIndex = aColIndex;
            this.cellStyle = aCellStyle;
        }
    }

    /// <summary>
    /// 单元格位置
    /// 行号和列号都是基于0开始的数字
    /// </summary>
    public class AsposeExcelCellPosition
    {
        /// <summary>
        /// 列号
        /// </summary>
        public int ColumnIndex { get; set; }

        /// <summary>
        /// 行号
        /// </summary>
        public int RowIndex { get; set; }
    }

    /// <summary>
    /// 单元格样式列表
    /// </summary>
    public class AsposeExcelCellStyle : AsposeExcelCellPosition
    {
        /// <summary>
        /// Takes the target workbook because a Style is made from a specific workbook and is built
        /// when it is applied.
        /// </summary>
        public Func<Workbook, Style> StyleFunc { get; set; }
    }

    /// <summary>
    /// 单元格数据
    /// </summary>
    public class CellItem
    {
        /// <summary>
        /// 行号
        /// </summary>
        public int Row { get; set; }

        /// <summary>
        /// 列号
        /// </summary>
        public int Col { get; set; }

        /// <summary>
        /// 值
        /// </summary>
        public string Value { get; set; }
    }

    /// <summary>
    /// 列表数据
    /// </summary>
    public class ListItem
    {
        /// <summary>
        /// 开始行
        /// </summary>
        public int StartRow { get; set; }

        /// <summary>
        /// 开始列
        /// </summary>
        public int StartColumn { get; set; }

        /// <summary>
        /// 结束列
        /// </summary>
        public int EndColumn { get; set; }

        /// <summary>
        /// 数据
        /// </summary>
        public string[][] Values { get; set; }
    }

    /// <summary>
    /// 图片数据
    /// </summary>
    public class PictureItem
    {
        /// <summary>
        /// 开始行
        /// </summary>
        public int StartRow { get; set; }

        /// <summary>
        /// 开始列
        /// </summary>
        public int StartColumn { get; set; }

        /// <summary>
        /// 结束行
        /// </summary>
        public int EndRow { get; set; }

        /// <summary>
        /// 结束列
        /// </summary>
        public int EndColumn { get; set; }

        /// <summary>
        /// 图片流
        /// </summary>
        public Stream Picture { get; set; }
    }

    /// <summary>
    /// 页面数据
    /// </summary>
    public class PageItem
    {
        /// <summary>
        /// Every collection starts empty. ColumnWidthList maps a column index to a width.
        /// </summary>
        public PageItem()
        {
            CellItemList = new List<CellItem>();
            ListItemList = new List<ListItem>();
            PictureItemList = new List<PictureItem>();
            ColumnWidthList = new Dictionary<int, double>();
        }

        /// <summary>
        /// 页面名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 单元格列表
        /// </summary>
        public List<CellItem> CellItemList { get; set; }

        /// <summary>
        /// 列表集合
        /// </summary>
        public List<ListItem> ListItemList { get; set; }

        /// <summary>
        /// 图片列表
        /// </summary>
        public List<PictureItem> PictureItemList { get; set; }

        /// <summary>
        /// 列宽设置
        /// </summary>
        public IDictionary<int, double> ColumnWidthList { get; set; }
    }
}

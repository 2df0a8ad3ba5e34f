/*
 * Builds legacy .xls (HSSF) workbooks from a DataTable, a DataSet, HTML table markup or a list of
 * objects. The result is streamed to the current HTTP response as an attachment, returned as
 * bytes, or written to a file on disk. It also reads .xls files, and for typed import .xlsx files,
 * back into DataTables, a DataSet or new entities filled by reflection. Per-cell style overrides
 * preset with PresetCellStyle are shared instance state, and the DataTable and HTML export methods
 * and SetValue read them. The instance-builder path (Create, then SetValue, MergeColumn or
 * DrawBorder, then Save) relies on Workbook, Sheet and Path, which only Create assigns, so Create
 * must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using System.Web;
using System.Data;
using NPOI.XSSF.UserModel;
using NPOI.SS.Util;
using Ionic.Zip;
using System.Data.SqlClient;
using System.Configuration;
using System.Text.RegularExpressions;
using NLog;
using System.Reflection;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace Branebex.Common.Utility
{
    /// <summary>
    /// Mixes static conversion helpers with instance state. The instance state is the preset style
    /// groups, plus the Workbook, Sheet and Path that Create fills in. An instance made with new
    /// has no workbook, so only the methods that build their own workbook can be used on it.
    /// </summary>
    public class NpoiExcelHelper : IDisposable
    {
        /// <summary>
        /// NpoiExcel操作类
        /// </summary>

        #region 私有属性


        public string FilePath
        {
            get;
            set;
        }

        /// <summary>
        /// 单元格样式列表
        /// </summary>
        private List<IGrouping<Func<IWorkbook, HSSFCellStyle>, NpoiExcelCellStyle>> _cellStyleListField;
        /// <summary>
        /// Lazily creates an empty list, so every export method can Select over it even when
        /// PresetCellStyle was never called. An empty list means no cell gets an override style.
        /// </summary>
        private List<IGrouping<Func<IWorkbook, HSSFCellStyle>, NpoiExcelCellStyle>> _cellStyleList
        {
            get
            {
                if (_cellStyleListField == null)
                {
                    _cellStyleListField = new List<IGrouping<Func<IWorkbook, HSSFCellStyle>, NpoiExcelCellStyle>>();
                }

                return _cellStyleListField;
            }
            set { _cellStyleListField = value; }
        }

        /// <summary>
        /// 设置单元格显示样式
        /// </summary>
        /// <param name="cellStyleList">单元格样式设置列表</param>
        public void PresetCellStyle(List<NpoiExcelCellStyle> cellStyleList)
        {
            //对单元格样式对象集合进行分组
            _cellStyleList = cellStyleList.GroupBy(x => x.StyleFunc).ToList();
        }

        /// <summary>
        ///  将Datatable数据导出到Excel中
        /// </summary>
        /// <param name="dtSource">Datatable数据源</param>
        /// <param name="CloumnList">列头数组</param>
        /// <param name="HeaderText">文件名</param>
        public void Export(DataTable dtSource, string[] CloumnList, string HeaderText)
        {
            // With a null HeaderText the concatenation yields just ".xls", because string
            // concatenation treats null as empty.
            string fileName = HeaderText + ".xls";

            HttpContext.Current.Response.ContentType = "application/vnd.ms-excel";

            // Picks the Content-Disposition form from the lowercased user agent. Agents that
            // contain the checked substring get the raw file name, and all others get the name
            // URL-encoded as UTF-8.
            if (HttpContext.Current.Request.UserAgent.ToLower().IndexOf("firefox") > -1)
            {
                HttpContext.Current.Response.AddHeader("Content-Disposition", string.Format("attachment;filename={0}", fileName));//处理火狐
            }
            else
            {
                HttpContext.Current.Response.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(fileName, System.Text.Encoding.UTF8));
            }
            // Drops any content already buffered, so the response body holds only the workbook
            // bytes written at the end.
            HttpContext.Current.Response.Clear();
            //将表格数据Datatable添加到Excel表格中
            HSSFWorkbook workbook = new HSSFWorkbook();

            ISheet sheet = workbook.CreateSheet("Sheet1");
            // The value is measured in characters, not in the 1/256-character units that
            // SetColumnWidth takes.
            sheet.DefaultColumnWidth = 15;
            //设置单元格样式
            ICellStyle commonStyle = workbook.CreateCellStyle();
            //边框样式
            commonStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            commonStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            commonStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
            commonStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            //水平居中样式
            commonStyle.Alignment = HorizontalAlignment.Center;
            commonStyle.VerticalAlignment = VerticalAlignment.Center;
            //字体显示
            IFont font = workbook.CreateFont();
            font.FontHeightInPoints = 12;
            font.Boldweight = (short)FontBoldWeight.Bold;
            commonStyle.SetFont(font);

            // Runs each group's style factory exactly once against this workbook, because an HSSF
            // style belongs to the workbook that created it. Each resulting style is paired with
            // the (row, column) coordinates of its group. Two preset entries that share one
            // factory delegate therefore share one style object.
            var cellStyle = _cellStyleList.Select(x => new { Style = x.Key(workbook), CellList = x.Select(w => new { w.RowIndex, w.ColumnIndex }).ToList() }).ToList();


            //设置表头
            if (CloumnList.Length > 0)
            {
                #region 表头及样式

                IRow headerRow = sheet.CreateRow(0);
                for (int i = 0; i < CloumnList.Length; i++)
                {
                    ICell cell = headerRow.CreateCell(i);
                    cell.SetCellValue(CloumnList[i]);

                    // In this overload a header cell only takes a preset whose RowIndex is -1.
                    // FirstOrDefault means that when several groups list the same coordinates, the
                    // group that comes earlier in the list wins.
                    var item = cellStyle.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == i && w.RowIndex == -1));
                    if (item != null)
                    {
                        cell.CellStyle = item.Style;
                    }
                    else
                    {
                        // The fallback header style has thin borders on all sides, centred text
                        // and a 12-point bold font.
                        cell.CellStyle = commonStyle;
                    }
                }

                #endregion
            }

            //构建每一行

            if (dtSource.Rows.Count > 0)
            {
                for (int i = 0; i < dtSource.Rows.Count; i++)
                {
                    IRow dataRow = sheet.CreateRow(i + 1);
                    for (int j = 0; j < dtSource.Columns.Count; j++)
                    {
                        ICell cell = dataRow.CreateCell(j);
                        // Data rows start at sheet row 1 under the header. A DBNull passes the
                        // null test and is written through ToString, which gives an empty string.
                        if (dtSource.Rows[i][j] != "" && dtSource.Rows[i][j] != null)
                        {
                            // Only boxed Int32 values become numeric cells. Long, decimal, double
                            // and date values all go in as their ToString text.
                            if (dtSource.Rows[i][j].GetType().FullName == "System.Int32")
                            {
                                cell.SetCellValue(Convert.ToInt32(dtSource.Rows[i][j]));
                            }
                            else
                            {
                                cell.SetCellValue(dtSource.Rows[i][j].ToString());
                            }
                        }
                        else
                        {

                            cell.SetCellValue(dtSource.Rows[i][j] as string);
                        }

                        // Data cells are looked up by their zero-based data index i, not by the
                        // sheet row i+1. A preset at (0, 2) styles the third cell of the first
                        // data row, which sits in sheet row 1. An unmatched data cell gets no
                        // style, not the common style.
                        var item = cellStyle.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == j && w.RowIndex == i));
                        if (item != null)
                        {
                            cell.CellStyle = item.Style;

                        }

                    }
                }
            }

            // The workbook is serialized to memory first, so the full byte array is ready before
            // anything is sent.
            using (MemoryStream ms = new MemoryStream())
            {
                workbook.Write(ms);
                HttpContext.Current.Response.BinaryWrite(ms.ToArray());
                // Response.End stops the request. In classic ASP.NET it does this by raising a
                // ThreadAbortException, so a caller never gets a normal return from this method.
                HttpContext.Current.Response.End();
            }
        }

        /// <summary>
        /// 导出表格
        /// </summary>
        /// <param name="html"></param>
        /// <param name="HeaderText"></param>
        public void ExportTable(string html, string HeaderText = null)
        {
            string fileName = HeaderText + ".xls";
            HttpContext.Current.Response.ContentType = "application/vnd.ms-excel";
            if (HttpContext.Current.Request.UserAgent.ToLower().IndexOf("firefox") > -1)
            {
                HttpContext.Current.Response.AddHeader("Content-Disposition", string.Format("attachment;filename={0}", fileName));//处理火狐
            }
            else
            {
                HttpContext.Current.Response.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(fileName, System.Text.Encoding.UTF8));
            }
            HttpContext.Current.Response.Clear();
            //解析html获取行
            MatchCollection tblRows = Regex.Matches(html, "<tr[^>]*>[\\s\\S]*?<\\/tr>", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
            //将表格数据Datatable添加到Excel表格中
            HSSFWorkbook workbook = new HSSFWorkbook();
            HSSFSheet sheet = (HSSFSheet)workbook.CreateSheet("Sheet1");
            //设置单元格样式
            ICellStyle commonStyle = workbook.CreateCellStyle();
            //边框样式
            commonStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            commonStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            commonStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
            commonStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            //水平居中样式
            commonStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            commonStyle.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Center;
            //字体显示
            IFont font = workbook.CreateFont();
            font.FontHeightInPoints = 12;
            font.Boldweight = (short)FontBoldWeight.Bold;
            commonStyle.SetFont(font);

            var cellStyle = _cellStyleList.Select(x => new { Style = x.Key(workbook), CellList = x.Select(w => new { w.RowIndex, w.ColumnIndex }).ToList() }).ToList();
            // Sheet row rowIndex is created for every <tr> match, even when none of its cells
            // match the pattern below.
            for (int rowIndex = 0; rowIndex < tblRows.Count; rowIndex++)
            {
                HSSFRow rowTemp = (HSSFRow)sheet.CreateRow(rowIndex);
                // Only <td> elements are collected. <th> cells produce nothing in the sheet.
                MatchCollection cells = Regex.Matches(tblRows[rowIndex].Value, "<td[^>]*>[\\s\\S]*?<\\/td>", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
                for (int cellIndex = 0; cellIndex < cells.Count; cellIndex++)
                {
                    // The preset lookup uses the cell's position among the row's <td> matches and
                    // the <tr> position. It does not use the target column from the col attribute.
                    var item = cellStyle.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == cellIndex && w.RowIndex == rowIndex));

                    // A cell is only used when its opening tag carries rowspan, colspan, row and
                    // col in that order, each in double quotes. Because "." does not match a
                    // newline, its text must also sit on one line. Example: <td rowspan="1"
                    // colspan="3" row="0" col="2">Sum</td> gives nRow 1, nCol 3, nRow1 0, nCol1 2
                    // and the value "Sum". A <td> that does not fit is skipped entirely.
                    Match match = Regex.Match(cells[cellIndex].Value, "<td.*?rowspan=\"(?<row>.*?)\".*?colspan=\"(?<col>.*?)\".*?row=\"(?<row1>.*?)\".*?col=\"(?<col1>.*?)\">(?<value>.*?)<\\/td>", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
                    if (match.Success)
                    {
                        // Convert.ToInt32 throws a FormatException on a non-numeric attribute
                        // value, and that ends the whole export.
                        int nRow = Convert.ToInt32(match.Groups["row"].Value);
                        int nCol = Convert.ToInt32(match.Groups["col"].Value);
                        int nRow1 = Convert.ToInt32(match.Groups["row1"].Value);
                        int nCol1 = Convert.ToInt32(match.Groups["col1"].Value);
                        string sValue = match.Groups["value"].Value;
                        // For colspan 1 the cell goes to the column named by the col attribute,
                        // and the column width is sized from the text.
                        if (nCol == 1)
                        {
                            
                            ICell cellNew = rowTemp.CreateCell(nCol1);
                            cellNew.SetCellValue(sValue);
                            if (item != null)
                            {
                                cellNew.CellStyle = item.Style;
                            }
                            else
                            {
                                cellNew.CellStyle = commonStyle;
                            }
                            if (sValue.Length > 0)
                            {
                                //根据字符长度设置列宽
                                int nWidth = sValue.Length * 25 / 6;//中文最长最后设置 每个字符5
                                if (nWidth > 255)
                                    nWidth = 250;
                                sheet.SetColumnWidth(cellNew.ColumnIndex, nWidth * 256);
                            }
                        }
                        else if (nCol == 0)
                        {
                            // For colspan 0 the cell is written without touching the column width.
                            ICell cellNew = rowTemp.CreateCell(nCol1);
                            cellNew.SetCellValue(sValue);
                            if (item != null)
                            {
                                cellNew.CellStyle = item.Style;
                            }
                            else
                            {
                                cellNew.CellStyle = commonStyle;
                            }
                        }
                        // A merge is added only when the cell spans more than one row or more than
                        // one column.
                        if (nRow > 1 || nCol > 1)
                        {
                            //合并单元格
                            int firstR = 0, lastR = 0, firstC = 0, lastC = 0;
                            if (nRow > 1)
                            {
                                // The row span is anchored on the row attribute, not on the <tr>
                                // position. With row="2" and rowspan="3" the merge covers sheet
                                // rows 2 to 4.
                                firstR = nRow1;
                                lastR = firstR + nRow - 1;
                            }
                            else
                            {
                                // Without a row span, the merge stays on the current <tr> row.
                                firstR = lastR = rowIndex;
                            }
                            if (nCol > 1)
                            {
                                // Every column in the span gets its own cell with the same text
                                // and style, so borders cover the whole merged area. With col="1"
                                // and colspan="3", lastC starts at 4 and cells 1, 2 and 3 are
                                // written. nCol1 ends at 4, so lastC becomes 3 and the merge
                                // covers columns 1 to 3.
                                firstC = nCol1;
                                lastC = nCol1 + nCol;
                                // This loop writes cells only into the current <tr> row. Lower
                                // rows of a row span receive no cells.
                                for (; nCol1 < lastC; nCol1++)
                                {
                                    ICell cellNew = rowTemp.CreateCell(nCol1);
                                    cellNew.SetCellValue(sValue);
                                    if (item != null)
                                    {
                                        cellNew.CellStyle = item.Style;
                                    }
                                    else
                                    {
                                        cellNew.CellStyle = commonStyle;
                                    }
                                }
                                lastC = nCol1 - 1;
                            }
                            else
                            {
                                // Row-only spans merge the single column named by the col
                                // attribute.
                                firstC = lastC = nCol1;
                            }

                            sheet.AddMergedRegion(new CellRangeAddress(firstR, lastR, firstC, lastC));
                        }
                    }
                }
            }
            using (MemoryStream ms = new MemoryStream())
            {
                workbook.Write(ms);
                HttpContext.Current.Response.BinaryWrite(ms.ToArray());
                HttpContext.Current.Response.End();
            }
        }

        /// <summary>
        ///  将Datatable数据导出到Excel中
        /// </summary>
        /// <param name="dtSource">Datatable数据源</param>
        /// <param name="fileName">文件名</param>
        public void Export(DataTable dtSource, string fileName = null)
        {
            // With no name given, the value from Function.GetGUID is used as the base name.
            fileName = (fileName ?? Function.GetGUID()) + ".xls";

            HttpContext.Current.Response.ContentType = "application/vnd.ms-excel";

            // This overload encodes the name with UrlPathEncode for every user agent, with no
            // check on the browser.
            HttpContext.Current.Response.AddHeader("Content-Disposition", string.Format("attachment;filename={0}", HttpUtility.UrlPathEncode(fileName)));

            HttpContext.Current.Response.Clear();
            //将表格数据Datatable添加到Excel表格中
            HSSFWorkbook workbook = new HSSFWorkbook();

            ISheet sheet = workbook.CreateSheet("Sheet1");
            sheet.DefaultColumnWidth = 15;
            //设置单元格样式


            ICellStyle commonStyle = workbook.CreateCellStyle();
            //边框样式
            commonStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thick;
            // This overload, ExportMemoryStream and both SaveInServer methods use thick borders.
            // The header-array Export and ExportTable use thin ones.
            commonStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thick;
            commonStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thick;
            commonStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thick;
            //水平居中样式
            commonStyle.Alignment = HorizontalAlignment.Center;
            commonStyle.VerticalAlignment = VerticalAlignment.Center;

            //字体显示
            IFont font = workbook.CreateFont();
            font.FontHeightInPoints = 12;
            font.Boldweight = (short)FontBoldWeight.Bold;
            commonStyle.SetFont(font);

            var cellStyle = _cellStyleList.Select(x => new { Style = x.Key(workbook), CellList = x.Select(w => new { w.RowIndex, w.ColumnIndex }).ToList() }).ToList();
            //设置表头
            if (dtSource.Columns.Count > 0)
            {
                #region 表头及样式

                IRow headerRow = sheet.CreateRow(0);
                for (int i = 0; i < dtSource.Columns.Count; i++)
                {
                    ICell cell = headerRow.CreateCell(i);

                    // DataColumn.ToString returns the column's Expression when one is set, and
                    // otherwise its ColumnName.
                    cell.SetCellValue(dtSource.Columns[i] != null ? dtSource.Columns[i].ToString() : "");
                    // Here the header lookup uses RowIndex 0, the same key the first data row uses
                    // below. A preset at (0, c) therefore styles both the header cell and the
                    // first data cell of column c.
                    var item = cellStyle.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == i && w.RowIndex == 0));
                    if (item != null)
                    {
                        cell.CellStyle = item.Style;
                    }
                    else
                    {
                        cell.CellStyle = commonStyle;
                    }
                }

                #endregion
            }

            //构建每一行
            if (dtSource.Rows.Count > 0)
            {
                for (int i = 0; i < dtSource.Rows.Count; i++)
                {
                    IRow dataRow = sheet.CreateRow(i + 1);

                    for (int j = 0; j < dtSource.Columns.Count; j++)
                    {
                        ICell cell = dataRow.CreateCell(j);
                        // A DBNull is written through ToString as an empty string. Every value,
                        // numbers included, becomes a text cell in this overload.
                        if (dtSource.Rows[i][j] != null && dtSource.Rows[i][j] != "")
                        {
                            cell.SetCellValue(dtSource.Rows[i][j].ToString());
                        }
                        else
                        {
                            cell.SetCellValue(dtSource.Rows[i][j] as string);
                        }
                        var item = cellStyle.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == j && w.RowIndex == i));
                        if (item != null)
                        {
                            cell.CellStyle = item.Style;
                        }
                    }
                }
            }

            using (MemoryStream ms = new MemoryStream())
            {
                workbook.Write(ms);
                HttpContext.Current.Response.BinaryWrite(ms.ToArray());
                HttpContext.Current.Response.End();
            }


        }

        /// <summary>
        /// Builds the same sheet as the DataTable exports, but returns the serialized bytes without
        /// touching any HTTP response. The header cells come from CloumnList, while the data cells
        /// follow the DataTable's own column count, so the two counts may differ.
        /// </summary>
        public byte[] ExportMemoryStream(DataTable dtSource, string FileName, string[] CloumnList)
        {
            //将表格数据Datatable添加到Excel表格中
            HSSFWorkbook workbook = new HSSFWorkbook();

            ISheet sheet = workbook.CreateSheet("Sheet1");
            sheet.DefaultColumnWidth = 15;
            //设置单元格样式

            ICellStyle commonStyle = workbook.CreateCellStyle();
            //边框样式
            commonStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thick;
            commonStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thick;
            commonStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thick;
            commonStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thick;
            //水平居中样式
            commonStyle.Alignment = HorizontalAlignment.Center;
            commonStyle.VerticalAlignment = VerticalAlignment.Center;
            //字体显示
            IFont font = workbook.CreateFont();
            font.FontHeightInPoints = 12;
            font.Boldweight = (short)FontBoldWeight.Bold;
            commonStyle.SetFont(font);

            var cellStyle = _cellStyleList.Select(x => new { Style = x.Key(workbook), CellList = x.Select(w => new { w.RowIndex, w.ColumnIndex }).ToList() }).ToList();
            //设置表头
            if (CloumnList.Length > 0)
            {
                #region 表头及样式

                IRow headerRow = sheet.CreateRow(0);
                for (int i = 0; i < CloumnList.Length; i++)
                {
                    ICell cell = headerRow.CreateCell(i);
                    cell.SetCellValue(CloumnList[i]);
                    // The header preset key is RowIndex 0, which the first data row (i = 0) also
                    // matches below.
                    var item = cellStyle.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == i && w.RowIndex == 0));
                    if (item != null)
                    {
                        cell.CellStyle = item.Style;
                    }
                    else
                    {
                        cell.CellStyle = commonStyle;
                    }
                }

                #endregion
            }

            //构建每一行

            if (dtSource.Rows.Count > 0)
            {
                for (int i = 0; i < dtSource.Rows.Count; i++)
                {
                    IRow dataRow = sheet.CreateRow(i + 1);
                    for (int j = 0; j < dtSource.Columns.Count; j++)
                    {
                        ICell cell = dataRow.CreateCell(j);
                        if (dtSource.Rows[i][j] != "" && dtSource.Rows[i][j] != null)
                        {
                            cell.SetCellValue(dtSource.Rows[i][j].ToString());
                        }
                        else
                        {

                            cell.SetCellValue(dtSource.Rows[i][j] as string);
                        }
                        var item = cellStyle.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == j && w.RowIndex == i));
                        if (item != null)
                        {
                            cell.CellStyle = item.Style;

                        }
                    }
                }
            }

            using (MemoryStream ms = new MemoryStream())
            {
                workbook.Write(ms);
                // ToArray copies the buffer into a new array, so the returned bytes stay valid
                // after the stream is closed and disposed below.
                byte[] ls_byte = ms.ToArray();//这是EXCEL
                workbook = null;
                ms.Close();
                ms.Dispose();
                return ls_byte;
            }
        }

        /// <summary>
        /// Excel导入到DataTable
        /// </summary>
        /// <param name="FilePath">Excel文件路径</param>
        public DataTable Import(string FilePath)
        {

            DataTable dtSource = new DataTable();
            // HSSFWorkbook reads only the binary .xls format, so an .xlsx file fails here. A sheet
            // with no row 0 makes the GetRow(0) call below throw.
            HSSFWorkbook workbook = new HSSFWorkbook(File.Open(FilePath, FileMode.Open));

            ISheet sheet = workbook.GetSheetAt(0); //默认第一个excel sheet
            // LastRowNum is zero-based. A sheet whose last row is index 9 gives 10 rows to read.
            int numberOfRow = sheet.LastRowNum + 1; //excel 行数 
            // The column count comes from the physical cells of row 0. Data further right than row
            // 0 reaches is not read; rows run to the last one, and a gap row comes through empty.
            int numberOfCell = sheet.GetRow(0).PhysicalNumberOfCells;//excel 列数 
            // Any failure inside the loop reaches the caller.
            try
            {
                // Columns are named "0", "1", … by position, and every column is a string column.
                for (int i = 0; i < numberOfCell; i++)
                {
                    //设置datatable列
                    dtSource.Columns.Add(i.ToString());
                }

                // Row 0 is read as data here, unlike ImpotColumns, which turns it into column
                // names.
                for (int j = 0; j < numberOfRow; j++)
                {
                    DataRow dataRow = dtSource.NewRow();
                    for (int k = 0; k < numberOfCell; k++)
                    {
                        // A missing cell or row stores DBNull. Otherwise the cell object is assigned
                        // to a string column, which holds its text form.
                        dataRow[k] = sheet.GetRow(j)?.GetCell(k);
                    }
                    dtSource.Rows.Add(dataRow);
                }

            }
            catch (Exception)
            {
                throw;
            }
            sheet = null;
            workbook = null;

            return dtSource;
        }

        /// <summary>
        /// Excel导入到DataTable
        /// </summary>
        /// <param name="FilePath">Excel文件路径</param>
        public DataTable ImpotColumns(string FilePath)
        {

            DataTable dtSource = new DataTable();
            HSSFWorkbook workbook = new HSSFWorkbook(File.Open(FilePath, FileMode.Open));

            ISheet sheet = workbook.GetSheetAt(0); //默认第一个excel sheet
            int numberOfRow = sheet.LastRowNum + 1; //excel 行数 
            // The column count is the number of physical cells in row 0. Blank header cells that
            // were never created shrink it.
            int numberOfCell = sheet.GetRow(0).PhysicalNumberOfCells;//excel 列数 
            try
            {
                for (int i = 0; i < numberOfCell; i++)
                {
                    //设置datatable列；列名取单元格文本，空白的列名由 DataTable 命名
                    DataColumn dc = new DataColumn(sheet.GetRow(0).GetCell(i)?.ToString());
                    // Two header cells with the same text make DataColumnCollection.Add throw a
                    // DuplicateNameException.
                    dtSource.Columns.Add(dc);
                }

                // Reading starts at row 1 because row 0 supplied the column names.
                for (int j = 1; j < numberOfRow; j++)
                {
                    DataRow dataRow = dtSource.NewRow();
                    for (int k = 0; k < numberOfCell; k++)
                    {
                        dataRow[k] = sheet.GetRow(j)?.GetCell(k);
                    }
                    dtSource.Rows.Add(dataRow);
                }
            }
            catch (Exception e)
            {
                throw;
            }
            sheet = null;
            workbook = null;
            return dtSource;
        }

        /// <summary>
        /// 导入Excel所有Sheet
        /// </summary>
        /// <param name="FilePath">文件地址</param>
        /// <returns>DataSet数据集</returns>
        public DataSet ImpotAllExcel(string FilePath)
        {
            DataSet ds = new DataSet();
            HSSFWorkbook workbook = new HSSFWorkbook(File.Open(FilePath, FileMode.Open));

            for (int i = 0; i < workbook.NumberOfSheets; i++)
            {
                ISheet sheet = workbook.GetSheetAt(i);
                // Each DataTable takes its sheet's name.
                DataTable dtSource = new DataTable(sheet.SheetName);
                int numberOfRow = sheet.LastRowNum + 1; //excel 行数
                // A sheet with no row 0 gives no columns. Rows after it are still added, but they
                // hold no values.
                int numberOfCell = sheet.GetRow(0)?.PhysicalNumberOfCells ?? 0;//excel 列数，空表为 0 
                try
                {
                    for (int j = 0; j < numberOfCell; j++)
                    {
                        DataColumn dc = new DataColumn(sheet.GetRow(0).GetCell(j)?.ToString());
                        dtSource.Columns.Add(dc);
                    }

                    for (int j = 1; j < numberOfRow; j++)
                    {
                        // The row is fetched once per sheet row. A missing row leaves every column
                        // as DBNull.
                        IRow row = sheet.GetRow(j);
                        DataRow dataRow = dtSource.NewRow();
                        for (int k = 0; k < numberOfCell; k++)
                        {
                            dataRow[k] = row?.GetCell(k);
                        }
                        dtSource.Rows.Add(dataRow);
                    }
                }
                catch (Exception e)
                {
                    throw;
                }
                sheet = null;
                // Tables are added in sheet order, so ds.Tables[i] matches sheet i.
                ds.Tables.Add(dtSource);
            }

            workbook = null;
            return ds;
        }

        /// <summary>
        /// FileStream到本地路径文件
        /// </summary>
        /// <param name="fileStream">FileStream对象</param>
        /// <param name="filePath">文件路径</param>
        public void SaveAs(Stream fileStream, string filePath)
        {
            // FileMode.Create overwrites any existing file at filePath. FileShare.None keeps other
            // openers out until the copy finishes.
            FileStream fileStreamOut = new FileStream(filePath, System.IO.FileMode.Create, FileAccess.Write, FileShare.None);
            int bytesRead = 0;
            int bufferSize = 4096;
            byte[] bytes = new byte[bufferSize];
            // Copies in 4096-byte chunks until Read returns 0, so a short read in the middle does
            // not end the copy early.
            while ((bytesRead = fileStream.Read(bytes, 0, bufferSize)) > 0)
            {
                fileStreamOut.Write(bytes, 0, bytesRead);
            }
            fileStreamOut.Close();
            // The caller's input stream is closed here as well. The caller must not use it after
            // this call.
            fileStream.Close();

            fileStreamOut.Dispose();
            fileStream.Dispose();
        }

        /// <summary>
        /// 根据传入columns创建文件
        /// </summary>
        /// <param name="Columns">列头</param>
        /// <returns></returns>
        public string CreateFile(string[] Columns)
        {
            // The target is a fresh .xls name inside the mapped temporary folder, built from
            // Function.GetTempFile and Function.GetGUID.
            string FilePath = HttpContext.Current.Server.MapPath(Function.GetTempFile()) + Function.GetGUID() + ".xls";
            try
            {
                HSSFWorkbook hssfworkbook = new HSSFWorkbook();

                ISheet sheet = hssfworkbook.CreateSheet("sheet1");

                IRow rowHeader = sheet.CreateRow(0);

                // Writes only the header row, with no styles. Nothing else goes into the workbook.
                for (int i = 0; i < Columns.Length; i++)
                {
                    ICell cell = rowHeader.CreateCell(i);
                    cell.SetCellValue(Columns[i]);
                }

                // FileMode.Create truncates any file already at this path.
                FileStream file = new FileStream(FilePath, FileMode.Create);
                hssfworkbook.Write(file);
                file.Dispose();
                hssfworkbook = null;

                return FilePath;
            }
            catch (Exception e)
            {
                // A failure reaches the caller; no path is returned.
                throw;
            }

        }

        /// <summary>
        ///  将Datatable数据保存到位置文件
        /// </summary>
        /// <param name="dtSource">Datatable数据源</param>
        /// <param name="filpath">文件地址</param>
        public void SaveInServer(DataTable dtSource, string filpath)
        {

            //将表格数据Datatable添加到Excel表格中
            HSSFWorkbook workbook = new HSSFWorkbook();

            // Writes to filpath what the DataTable overload of Export streams to the browser, with
            // the same header and data styling rules.
            ISheet sheet = workbook.CreateSheet("Sheet1");
            sheet.DefaultColumnWidth = 15;
            //设置单元格样式


            ICellStyle commonStyle = workbook.CreateCellStyle();
            //边框样式
            commonStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thick;
            commonStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thick;
            commonStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thick;
            commonStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thick;
            //水平居中样式
            commonStyle.Alignment = HorizontalAlignment.Center;
            commonStyle.VerticalAlignment = VerticalAlignment.Center;

            //字体显示
            IFont font = workbook.CreateFont();
            font.FontHeightInPoints = 12;
            font.Boldweight = (short)FontBoldWeight.Bold;
            commonStyle.SetFont(font);

            var cellStyle = _cellStyleList.Select(x => new { Style = x.Key(workbook), CellList = x.Select(w => new { w.RowIndex, w.ColumnIndex }).ToList() }).ToList();
            //设置表头
            if (dtSource.Columns.Count > 0)
            {
                #region 表头及样式

                IRow headerRow = sheet.CreateRow(0);
                for (int i = 0; i < dtSource.Columns.Count; i++)
                {
                    ICell cell = headerRow.CreateCell(i);

                    cell.SetCellValue(dtSource.Columns[i] != null ? dtSource.Columns[i].ToString() : "");
                    // The header preset key is RowIndex 0, which also matches the first data row.
                    var item = cellStyle.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == i && w.RowIndex == 0));
                    if (item != null)
                    {
                        cell.CellStyle = item.Style;
                    }
                    else
                    {
                        cell.CellStyle = commonStyle;
                    }
                }

                #endregion
            }

            //构建每一行
            if (dtSource.Rows.Count > 0)
            {
                for (int i = 0; i < dtSource.Rows.Count; i++)
                {
                    IRow dataRow = sheet.CreateRow(i + 1);

                    for (int j = 0; j < dtSource.Columns.Count; j++)
                    {
                        ICell cell = dataRow.CreateCell(j);
                        if (dtSource.Rows[i][j] != null && dtSource.Rows[i][j] != "")
                        {
                            cell.SetCellValue(dtSource.Rows[i][j].ToString());
                        }
                        else
                        {
                            cell.SetCellValue(dtSource.Rows[i][j] as string);
                        }
                        // Data cells use the zero-based data index i. The same (0, c) preset that
                        // styled the header applies here to the cell below it.
                        var item = cellStyle.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == j && w.RowIndex == i));
                        if (item != null)
                        {
                            cell.CellStyle = item.Style;
                        }
                    }
                }
            }

            // FileMode.Create replaces any existing file at filpath.
            FileStream file = new FileStream(filpath, FileMode.Create);
            workbook.Write(file);
            file.Dispose();
            workbook = null;

        }

        /// <summary>
        /// 导出DataSet到Excel
        /// </summary>
        /// <param name="dsSource">DataSet数据源</param>
        /// <param name="filpath">文件地址</param>
        public void SaveInServer(DataSet dsSource, string filpath)
        {
            // One workbook holds one sheet per DataTable, in the order of dsSource.Tables.
            HSSFWorkbook workbook = new HSSFWorkbook();

            foreach (DataTable dtSource in dsSource.Tables)
            {
                // The sheet takes the table's name. Two tables whose names clash as sheet names
                // make CreateSheet throw.
                ISheet sheet = workbook.CreateSheet(dtSource.TableName);
                sheet.DefaultColumnWidth = 15;
                    //设置单元格样式


                ICellStyle commonStyle = workbook.CreateCellStyle();
                //边框样式
                commonStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thick;
                commonStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thick;
                commonStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thick;
                commonStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thick;
                //水平居中样式
                commonStyle.Alignment = HorizontalAlignment.Center;
                commonStyle.VerticalAlignment = VerticalAlignment.Center;

                //字体显示
                IFont font = workbook.CreateFont();
                font.FontHeightInPoints = 12;
                font.Boldweight = (short)FontBoldWeight.Bold;
                commonStyle.SetFont(font);

                // The preset factories run again for each table. The same coordinates are then
                // styled on every sheet, each sheet with its own style object.
                var cellStyle = _cellStyleList.Select(x => new { Style = x.Key(workbook), CellList = x.Select(w => new { w.RowIndex, w.ColumnIndex }).ToList() }).ToList();
                //设置表头
                if (dtSource.Columns.Count > 0)
                {
                    #region 表头及样式

                    IRow headerRow = sheet.CreateRow(0);
                    for (int i = 0; i < dtSource.Columns.Count; i++)
                    {
                        ICell cell = headerRow.CreateCell(i);

                        cell.SetCellValue(dtSource.Columns[i] != null ? dtSource.Columns[i].ToString() : "");
                        var item = cellStyle.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == i && w.RowIndex == 0));
                        if (item != null)
                        {
                            cell.CellStyle = item.Style;
                        }
                        else
                        {
                            cell.CellStyle = commonStyle;
                        }
                    }

                    #endregion
                }

                //构建每一行
                if (dtSource.Rows.Count > 0)
                {
                    for (int i = 0; i < dtSource.Rows.Count; i++)
                    {
                        IRow dataRow = sheet.CreateRow(i + 1);

                        for (int j = 0; j < dtSource.Columns.Count; j++)
                        {
                            ICell cell = dataRow.CreateCell(j);
                            if (dtSource.Rows[i][j] != null && dtSource.Rows[i][j] != "")
                            {
                                cell.SetCellValue(dtSource.Rows[i][j].ToString());
                            }
                            else
                            {
                                cell.SetCellValue(dtSource.Rows[i][j] as string);
                            }
                            var item = cellStyle.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == j && w.RowIndex == i));
                            if (item != null)
                            {
                                cell.CellStyle = item.Style;
                            }
                        }
                    }
                }
            }

            FileStream file = new FileStream(filpath, FileMode.Create);
            workbook.Write(file);
            file.Dispose();
            workbook = null;

        }

        #endregion
        #region 转换方法

        /// <summary>
        /// 将数据集合转换为 DataTable
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="items">要转换的数据集合</param>
        /// <returns></returns>
        public static DataTable ToDataTable<T>(List<T> items)
        {
            // The table takes the type's short name, and its columns follow the public instance
            // properties.
            var tb = new DataTable(typeof(T).Name);

            PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (var prop in props)
            {
                // GetDefault decides which properties become columns. A property whose type name
                // matches none of its checks, or matches Guid or Object, is left out. A
                // Nullable<int> property stays in, because its full name contains "System.Int32",
                // and it gets a plain Int32 column.
                if (GetDefault(prop.PropertyType.FullName) == null)
                {
                    continue;
                }
                tb.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
            }

            foreach (var item in items)
            {
                // Null entries in items are skipped, so the row count can be lower than
                // items.Count.
                if (item == null)
                {
                    continue;
                }

                var row = tb.NewRow();

                foreach (var prop in props)
                {
                    if (GetDefault(prop.PropertyType.FullName) == null)
                    {
                        continue;
                    }
                    // Null property values are replaced with the same per-type default used for
                    // the column test. A null DateTime? is stored as DateTime.MinValue.
                    row[prop.Name] = prop.GetValue(item, null) ?? GetDefault(prop.PropertyType.FullName);
                }

                tb.Rows.Add(row);
            }

            return tb;
        }

        /// <summary>
        /// 获取数据类型的初始化值
        /// </summary>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public static object GetDefault(string dataType)
        {
            // Matches by substring on the type's full name, in order, and the first hit wins.
            // Generic and array names that contain a listed name also match. For example,
            // "System.Nullable`1[[System.Boolean, …]]" returns false.
            if (dataType.Contains("System.String"))
            {
                return "";
            }
            else if (dataType.Contains("System.Boolean"))
            {
                return false;
            }
            else if (dataType.Contains("System.Decimal"))
            {
                // Decimal names get a boxed double zero, not a decimal zero.
                return 0d;
            }
            else if (dataType.Contains("System.DateTime"))
            {
                return DateTime.MinValue;
            }
            else if (dataType.Contains("System.Int64"))
            {
                // The Int64 and Int16 checks both return a boxed int zero.
                return 0;
            }
            else if (dataType.Contains("System.Guid"))
            {
                // Returning null for Guid is what makes ToDataTable leave Guid properties out.
                return null;
            }
            else if (dataType.Contains("System.Int16"))
            {
                return 0;
            }
            else if (dataType.Contains("Int32"))
            {
                return 0;
            }
            else if (dataType.Contains("System.Object"))
            {
                return null;
            }

            // Any type matched by none of the checks also returns null and is left out.
            return null;
        }



        #endregion

        /// <summary>
        /// The target file path, set by Create and used by Save.
        /// </summary>
        public string Path
        {
            get;
            set;
        }

        /// <summary>
        /// The workbook built by Create. CreateStyle, SetValue and Save use it.
        /// </summary>
        internal HSSFWorkbook Workbook
        {
            get;
            set;
        }

        /// <summary>
        /// The single sheet that Create makes. SetValue, MergeColumn and DrawBorder work on it.
        /// </summary>
        internal ISheet Sheet
        {
            get;
            set;
        }

        /// <summary>
        /// 创建Excel对象
        /// </summary>
        /// <param name="Columns"></param>
        /// <returns></returns>
        public static NpoiExcelHelper Create(string[] Columns)
        {
            // The workbook is only built in memory here. Nothing is written to Path until Save is
            // called.
            NpoiExcelHelper newExcel = new NpoiExcelHelper();

            // Path points into the mapped temporary folder with a fresh name from
            // Function.GetGUID.
            newExcel.Path = HttpContext.Current.Server.MapPath(Function.GetTempFile()) + Function.GetGUID() + ".xls";
            try
            {

                newExcel.Workbook = new HSSFWorkbook();

                newExcel.Sheet = newExcel.Workbook.CreateSheet("sheet1");

                // Writes an unstyled header row from Columns at sheet row 0.
                IRow rowHeader = newExcel.Sheet.CreateRow(0);

                for (int i = 0; i < Columns.Length; i++)
                {
                    ICell cell = rowHeader.CreateCell(i);
                    cell.SetCellValue(Columns[i]);
                }

                return newExcel;
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// 创建样式
        /// </summary>
        /// <returns></returns>
        public ICellStyle CreateStyle()
        {
            // The style belongs to this Workbook, so it can be passed to SetValue or assigned to
            // cells of this sheet only.
            return Workbook.CreateCellStyle();
        }

        /// <summary>
        /// 把datatable表格数据同步到excel
        /// </summary>
        /// <param name="dtSource"></param>
        /// <param name="headerStyle"></param>
        /// <param name="cellStyle"></param>
        public void SetValue(DataTable dtSource, ICellStyle headerStyle = null, ICellStyle cellStyle = null)
        {
            // The preset factories run against this instance's Workbook, so Create must already
            // have run.
            var cellStyleItems = _cellStyleList.Select(x => new { Style = x.Key(Workbook), CellList = x.Select(w => new { w.RowIndex, w.ColumnIndex }).ToList() }).ToList();

            if (dtSource.Columns.Count > 0)
            {
                #region 表头及样式 Heard Style

                // The header goes to sheet row 0, the row Create filled from its Columns argument.
                IRow headerRow = Sheet.CreateRow(0);

                for (int i = 0; i < dtSource.Columns.Count; i++)
                {
                    ICell cell = headerRow.CreateCell(i);
                    cell.SetCellValue(dtSource.Columns[i] != null ? dtSource.Columns[i].ToString() : "");
                    var item = cellStyleItems.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == i && w.RowIndex == 0));
                    if (item != null)
                    {
                        cell.CellStyle = item.Style;
                    }

                    // A headerStyle argument wins over any preset, because it is assigned after
                    // the preset lookup. A header cell with neither a preset nor this argument
                    // keeps the default style.
                    if (headerStyle != null)
                    {
                        cell.CellStyle = headerStyle;
                    }
                }

                #endregion
            }

            if (dtSource.Rows.Count > 0)
            {
                for (int i = 0; i < dtSource.Rows.Count; i++)
                {
                    IRow dataRow = Sheet.CreateRow(i + 1);

                    for (int j = 0; j < dtSource.Columns.Count; j++)
                    {
                        ICell cell = dataRow.CreateCell(j);
                        // DBNull values are written through ToString as empty text, and every
                        // value becomes a text cell.
                        if (dtSource.Rows[i][j] != null && dtSource.Rows[i][j] != "")
                        {
                            cell.SetCellValue(dtSource.Rows[i][j].ToString());
                        }
                        else
                        {
                            cell.SetCellValue(dtSource.Rows[i][j] as string);
                        }
                        var item = cellStyleItems.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == j && w.RowIndex == i));
                        if (item != null)
                        {
                            cell.CellStyle = item.Style;
                        }
                        // A cellStyle argument overrides the presets for every data cell.
                        if (cellStyle != null)
                        {
                            cell.CellStyle = cellStyle;
                        }


                    }
                }
            }
        }

        /// <summary>
        /// 合并单元格
        /// </summary>
        /// <param name="firstRow"></param>
        /// <param name="lastRow"></param>
        /// <param name="firstColumn"></param>
        /// <param name="lastColumn"></param>
        public void MergeColumn(int firstRow, int lastRow, int firstColumn, int lastColumn)
        {
            // All four bounds are zero-based and inclusive. (0, 0, 1, 3) merges columns 1 to 3 of
            // the top row.
            Sheet.AddMergedRegion(new CellRangeAddress(firstRow, lastRow, firstColumn, lastColumn));
        }

        public void DrawBorder(int firstRow, int lastRow, int firstColumn, int lastColumn)
        {
            CellRangeAddress range = new CellRangeAddress(firstRow, lastRow, firstColumn, lastColumn);
            // Every row and cell in the range must already exist, because GetRow and GetCell
            // return null for missing ones. The border goes onto the style object each cell points
            // to, not onto the cell, so every cell sharing that style gets the thick border too.
            for (int i = 0; i <= lastRow - firstRow; i++)
            {
                IRow row = Sheet.GetRow(i + firstRow);
                for (int j = 0; j <= lastColumn - firstColumn; j++)
                {
                    ICell cell = row.GetCell(j + firstColumn);
                    cell.CellStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thick;
                    cell.CellStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thick;
                    cell.CellStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thick;
                    cell.CellStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thick;
                }
            }

        }
        public void Save()
        {
            try
            {
                // FileMode.Create overwrites Path. Path and Workbook must have been set by Create.
                FileStream file = new FileStream(Path, FileMode.Create);
                Workbook.Write(file);
                file.Dispose();
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Only drops references. No file is written, and no stream is opened or closed.
        /// </summary>
        public void Dispose()
        {
            this.Path = null;
            this.Sheet = null;
            this.Workbook = null;
        }

        #region 将Excel转为对象

        /// <summary>
        ///  导入Excel转化成实体对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cellHeard"></param>
        /// <param name="filePath"></param>
        /// <param name="errorMsg"></param>
        /// <param name="errList"></param>
        /// <returns></returns>
        public static List<T> ExcelToEntityList<T>(Dictionary<string, string> cellHeard, string filePath, out StringBuilder errorMsg, out List<T> errList) where T : new()
        {
            List<T> list = new List<T>();
            errorMsg = new StringBuilder();
            errList = new List<T>();
            try
            {
                // The extension test is case-sensitive and anchored at the end, so ".xls" does not
                // match "a.xlsx". A name such as "A.XLS" matches neither branch and gives an empty
                // list with empty error output.
                if (Regex.IsMatch(filePath, ".xls$"))
                {
                    // The out parameters set above are replaced by the ones the helper returns.
                    list = Excel2003ToEntityList<T>(cellHeard, filePath, out errorMsg, out errList);
                }
                else if (Regex.IsMatch(filePath, ".xlsx$"))
                {
                    list = Excel2007ToEntityList<T>(cellHeard, filePath, out errorMsg, out errList);
                }

                return list;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private static List<T> Excel2003ToEntityList<T>(Dictionary<string, string> cellHeard, string filePath, out StringBuilder errorMsg, out List<T> errList) where T : new()
        {
            try
            {
                // The file stream is disposed once the first sheet has been read into entities.
                using (var fs = System.IO.File.OpenRead(filePath))
                {
                    HSSFWorkbook workbook = new HSSFWorkbook(fs);
                    HSSFSheet sheet = (HSSFSheet)workbook.GetSheetAt(0);
                    return ExcelToEntityList<T>(cellHeard, sheet, out errorMsg, out errList);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private static List<T> Excel2007ToEntityList<T>(Dictionary<string, string> cellHeard, string filePath, out StringBuilder errorMsg, out List<T> errList) where T : new()
        {
            try
            {
                using (var fs = System.IO.File.OpenRead(filePath))
                {
                    // XSSFWorkbook reads the .xlsx format. As with .xls, only the first sheet is
                    // read.
                    XSSFWorkbook workbook = new XSSFWorkbook(fs);
                    XSSFSheet sheet = (XSSFSheet)workbook.GetSheetAt(0);
                    return ExcelToEntityList<T>(cellHeard, sheet, out errorMsg, out errList);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private static List<T> ExcelToEntityList<T>(Dictionary<string, string> cellHeard, ISheet sheet, out StringBuilder errorMsg, out List<T> errList) where T : new()
        {
            errorMsg = new StringBuilder();
            errList = new List<T>();
            List<T> list = new List<T>();
            // Keys are property names and values are display names, both in dictionary enumeration
            // order. Cell j is read by position, so the j-th key must match the sheet's j-th
            // column.
            var head = cellHeard.Keys.ToList();
            var headName = cellHeard.Values.ToList();
            IRow headerRow = sheet.GetRow(0);
            for (int i = 0; i < headName.Count; i++)
            {
                // This only checks that each display name appears somewhere in row 0, not that it
                // sits at position j. A header row with a numeric cell makes StringCellValue
                // throw, and a missing row 0 throws as well.
                if (!headerRow.Cells.Select(x => x.StringCellValue).Contains(headName[i]))
                {
                    throw new Exception("Excel导入列信息不完整。");
                }
            }

            // Data rows run from 1 up to and including LastRowNum.
            for (int i = 1; i <= sheet.LastRowNum; i++)
            {
                if (sheet.GetRow(i) == null)
                {
                    continue;
                }
                if (sheet.GetRow(i).Cells.Count == 0)
                {
                    continue;
                }
                // A row is skipped when its first physical cell has blank text. Cells holds only
                // cells that exist, so that first cell may lie right of column 0.
                if (sheet.GetRow(i) != null && string.IsNullOrWhiteSpace(sheet.GetRow(i).Cells.FirstOrDefault().ToString()))
                {
                    continue;
                }
                T entity = new T();
                string rowErrMsg = "";
                for (int j = 0; j < head.Count; j++)
                {
                    // A dotted key such as "Address.City" goes one level deep. It sets City on the
                    // object that Address already holds on the new entity.
                    if (head[j].IndexOf(".") >= 0)
                    {
                        var propertyNames = head[j].Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                        var parentPropertyName = propertyNames[0];
                        var childPropertyName = propertyNames[1];
                        var parentProperty = entity.GetType().GetProperty(parentPropertyName);
                        if (parentProperty != null)
                        {
                            var parentPropertyObj = entity.GetType().GetProperty(parentPropertyName).GetValue(entity, null);
                            var childProperty = parentProperty.PropertyType.GetProperty(childPropertyName);
                            if (childProperty != null)
                            {
                                try
                                {
                                    // When the parent property holds null on a new T, SetValue
                                    // throws. The cell is then recorded as a conversion error like
                                    // any other.
                                    childProperty.SetValue(parentPropertyObj, GetExcelCellToProperty(childProperty.PropertyType, sheet.GetRow(i).GetCell(j)), null);
                                }
                                catch (Exception)
                                {
                                    // The row prefix is added once, on the first failing cell, and
                                    // each failing column's display name is appended after it. i
                                    // is the sheet row index, so the first row under the header
                                    // reports as 1.
                                    if (rowErrMsg.Length == 0)
                                    {
                                        rowErrMsg = "第" + i + "行数据转换异常：";
                                    }
                                    rowErrMsg += cellHeard[head[j]] + "列；";
                                    // The entity is added once per failing cell, so two bad cells
                                    // put the same entity into errList twice.
                                    errList.Add(entity);
                                }
                            }
                        }
                    }
                    else
                    {
                        var property = entity.GetType().GetProperty(head[j]);
                        if (property != null)
                        {
                            try
                            {
                                property.SetValue(entity, GetExcelCellToProperty(property.PropertyType, sheet.GetRow(i).GetCell(j)), null);
                            }
                            catch (Exception)
                            {
                                if (rowErrMsg.Length == 0)
                                {
                                    rowErrMsg = "第" + i + "行数据转换异常：";
                                }
                                rowErrMsg += cellHeard[head[j]] + "列；";
                                errList.Add(entity);
                            }
                        }
                    }
                }
                if (rowErrMsg.Length > 0)
                {
                    errorMsg.AppendLine(rowErrMsg);
                }
                // Entities with conversion errors are still returned in list, with the failing
                // properties left at their previous values.
                list.Add(entity);
            }
            return list;
        }

        /// <summary>
        /// 单元格类型转换
        /// </summary>
        /// <param name="targetType"></param>
        /// <param name="sourceCell"></param>
        /// <returns></returns>
        private static object GetExcelCellToProperty(Type targetType, ICell sourceCell)
        {
            // Value types start at their default, for example 0 or false, and reference types at
            // null. Empty or missing cells return this value.
            var propertyValue = targetType.IsValueType ? Activator.CreateInstance(targetType) : null;

            if (sourceCell == null || String.IsNullOrEmpty(sourceCell.ToString())) { return propertyValue; }
            object obj = null;
            // obj holds the raw cell content by cell type. A formula cell yields its formula text,
            // not its computed result.
            switch (sourceCell.CellType)
            {
                case CellType.Unknown: break;
                case CellType.Numeric:
                    {
                        obj = sourceCell.NumericCellValue;
                        break;
                    }
                case CellType.String:
                    {
                        obj = sourceCell.StringCellValue;
                        break;
                    }
                case CellType.Formula:
                    {
                        obj = sourceCell.CellFormula;
                        break;
                    }
                case CellType.Blank: break;
                case CellType.Boolean:
                    {
                        obj = sourceCell.BooleanCellValue;
                        break;
                    }
                case CellType.Error:
                    {
                        obj = sourceCell.ErrorCellValue;
                        break;
                    }
                default:
                    break;
            }

            // The switch uses the CLR short type name in lower case, for example "int32", "string"
            // or "nullable`1". Types with no case here, such as long, keep the default value chosen
            // above.
            string typeName = targetType.Name;
            switch (typeName.ToLower())
            {
                case "string":
                    {
                        // A numeric cell read into a string goes through double formatting. 12
                        // gives "12" and 3.5 gives "3.5".
                        propertyValue = obj.ToString();
                        break;
                    }
                case "int16":
                    {
                        // The numeric value is formatted, then parsed back to the target type.
                        // 12.0 gives "12" and then 12, but 12.5 gives "12.5", and that parse
                        // throws. A text cell makes NumericCellValue throw. Either exception is
                        // recorded as a row error by the caller.
                        double newValue = sourceCell.NumericCellValue;
                        propertyValue = Convert.ChangeType(newValue.ToString(), targetType);
                        break;
                    }
                case "int32":
                    {
                        double newValue = sourceCell.NumericCellValue;
                        propertyValue = Convert.ChangeType(newValue.ToString(), targetType);
                        break;
                    }
                case "int":
                    {
                        double newValue = sourceCell.NumericCellValue;
                        propertyValue = Convert.ChangeType(newValue.ToString(), targetType);
                        break;
                    }
                case "float":
                    {
                        double newValue = sourceCell.NumericCellValue;
                        propertyValue = (decimal?)Convert.ChangeType(newValue.ToString(), Nullable.GetUnderlyingType(targetType) ?? targetType);
                        break;
                    }
                // Every Nullable<> target lands here and is read as its underlying type.
                case "nullable`1":
                    {
                        // The underlying type is converted by a recursive call. A blank cell has
                        // already returned null above, before this point.
                        propertyValue = GetExcelCellToProperty(Nullable.GetUnderlyingType(targetType), sourceCell);
                        break;
                    }
                case "single":
                    {
                        double newValue = sourceCell.NumericCellValue;
                        propertyValue = Convert.ChangeType(newValue.ToString(), targetType);
                        break;
                    }
                case "decimal":
                case "double":
                    {
                        // Converts the double directly, without going through text, so 12.5 stays
                        // 12.5.
                        propertyValue = Convert.ChangeType(sourceCell.NumericCellValue, targetType);
                        break;
                    }
                case "boolean":
                    {
                        // Needs a boolean cell. Other cell types make BooleanCellValue throw.
                        propertyValue = sourceCell.BooleanCellValue;
                        break;
                    }
                case "datetime":
                    {
                        // DateCellValue reads a numeric cell as a date serial number.
                        propertyValue = sourceCell.DateCellValue;
                        break;
                    }
                case "guid":
                    {
                        // The cell text must be a valid Guid string, or Guid.Parse throws.
                        propertyValue = Guid.Parse(obj.ToString());
                        break;
                    }
            }

            return propertyValue;
        }
        #endregion

        #region 实体数据导出
        public static string ImportFileVirtualFolder
        {
            // Reads the setting once and caches it. An empty value is read again on every access,
            // because IsNullOrEmpty treats it as not cached.
            get { return string.IsNullOrEmpty(_ImportFileVirtualFolder) ? (_ImportFileVirtualFolder = GetAppSettingValue<string>("ImportFileVirtualFolder")) : _ImportFileVirtualFolder; }
        }
        private static string _ImportFileVirtualFolder;

        /// <summary>
        /// 数据表格导出
        /// </summary>
        /// <param name="cellHeard">Excel列头集合，Dictionary键为列头属性名，值为列头显示名称</param>
        /// <param name="enList"></param>
        /// <param name="sheetName"></param>
        /// <param name="filestr"></param>
        /// <param name="cellStyleList"></param>
        /// <returns></returns>
        public static string EntityListToExcel2003(Dictionary<string, string> cellHeard, System.Collections.IList enList, string sheetName, string filestr, List<NpoiExcelCellStyle> cellStyleList = null)
        {
            try
            {
                // A null preset list becomes an empty one, so the lookups below need no null
                // checks.
                if (cellStyleList == null)
                {
                    cellStyleList = new List<NpoiExcelCellStyle>();
                }

                string fileName = string.Format("{0}.xls", System.Guid.NewGuid());
                // The returned URL is folder + yyyy-MM-dd date + "/" + a GUID file name. The
                // folder setting must end with a separator for the parts to join.
                var strFileUrl = string.Format("{0}{1}/{2}", ImportFileVirtualFolder, DateTime.Now.ToString("yyyy-MM-dd"), fileName);
                var filePath = HttpContext.Current.Server.MapPath(strFileUrl);

                // The physical path is rebuilt from the same three parts, and this result replaces
                // the first MapPath result.
                filePath = HttpContext.Current.Server.MapPath(string.Format("{0}//{1}//{2}", ImportFileVirtualFolder, DateTime.Now.ToString("yyyy-MM-dd"), fileName));
                var dir = System.IO.Path.GetDirectoryName(filePath);
                // Creates the dated folder on the first export of each day.
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                IWorkbook workbook = new HSSFWorkbook();      //创建EXCEL文档2003版本
                ISheet sheet = workbook.CreateSheet(sheetName);    //创建EXCEL的Sheet对象
                IRow rowHeard = sheet.CreateRow(0);			    //第一行添加列头
                var head = cellHeard.Keys.ToList();

                var commonStyle = workbook.CreateCellStyle();
                // One shared red-font style, used for cells in a column keyed "ErrorMessage" that
                // have no preset.
                var redStyle = setCellStyle(workbook);
                //设置红色头
                IFont font1 = workbook.CreateFont();
                font1.Color = HSSFColor.Red.Index;
                //设置字体加粗样式
                font1.Boldweight = 32767;
                commonStyle.SetFont(font1);
                for (int i = 0; i < head.Count; i++)
                {
                    ICell cell = rowHeard.CreateCell(i);
                    cell.SetCellValue(cellHeard[head[i]]);
                    // The header row's row style is set to the red-font style. Cells with a
                    // matching preset get their own style.
                    rowHeard.RowStyle = commonStyle;

                    // In this method RowIndex means the sheet row, so the header is 0 and the
                    // first entity is 1. In the DataTable exports, data row 0 is the first entity.
                    // Each match calls the factory again, so every styled cell gets a new style
                    // object.
                    var item = cellStyleList.FirstOrDefault(x => x.ColumnIndex == i && x.RowIndex == 0);
                    if (item != null)
                    {
                        cell.CellStyle = item.StyleFunc(workbook);
                    }
                }

                int rowIndex = 1;
                foreach (var item in enList)
                {
                    IRow dataRow = sheet.CreateRow(rowIndex);
                    for (int i = 0; i < head.Count; i++)
                    {
                        var value = "";
                        object propertyValueObj = null;
                        PropertyInfo property = null;

                        // Same one-level "Parent.Child" rule as on import. A null parent leaves
                        // the cell empty.
                        if (head[i].IndexOf(".") >= 0)
                        {
                            var propertyNames = head[i].Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                            var parentPropertyName = propertyNames[0];
                            var childPropertyName = propertyNames[1];
                            // Properties are found on each item's runtime type, so a list can mix
                            // types that share the named properties.
                            var parentProperty = item.GetType().GetProperty(parentPropertyName);
                            if (parentProperty != null)
                            {
                                var parentPropertyVal = item.GetType().GetProperty(parentPropertyName).GetValue(item, null);
                                property = parentProperty.PropertyType.GetProperty(childPropertyName);
                                if (property != null && parentPropertyVal != null)
                                {
                                    propertyValueObj = property.GetValue(parentPropertyVal, null);
                                }
                            }
                        }
                        else
                        {
                            property = item.GetType().GetProperty(head[i]);
                            if (property != null)
                            {
                                propertyValueObj = property.GetValue(item, null);
                            }
                        }

                        // A null value or a missing property leaves the cell as an empty string.
                        // Every value is written as text.
                        if (propertyValueObj != null)
                        {
                            value = propertyValueObj.ToString();
                            // Blanks values that print as the minimum date in this exact text
                            // form. The test is on text, so it only matches when the current
                            // culture formats the date this way.
                            if (value.Trim() == "0001/1/1 0:00:00" || value.Trim() == "0001/1/1 23:59:59")
                            {
                                value = "";
                            }
                        }

                        var cell = dataRow.CreateCell(i);
                        cell.SetCellValue(value);
                        // A preset wins over the red error style.
                        var styleItem = cellStyleList.FirstOrDefault(x => x.ColumnIndex == i && x.RowIndex == rowIndex);
                        if (styleItem != null)
                        {
                            cell.CellStyle = styleItem.StyleFunc(workbook);
                        }
                        else if (head[i].Equals("ErrorMessage"))
                        {
                            cell.CellStyle = redStyle;
                        }
                    }
                    rowIndex++;
                }

                // FileMode.Create overwrites any file with the same name. Since each name is a new
                // GUID, that only happens on a clash.
                FileStream file = new FileStream(filePath, FileMode.Create);
                workbook.Write(file);
                file.Close();

                // Returns the virtual URL, not the physical path, so a caller can offer it as a
                // download link.
                return strFileUrl;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private static HSSFCellStyle setCellStyle(IWorkbook workbook)
        {
            // Each call creates a new style and font in the given workbook.
            var redStyle = (HSSFCellStyle)workbook.CreateCellStyle();
            //设置红色头
            HSSFFont font1 = (HSSFFont)workbook.CreateFont();
            font1.Color = HSSFColor.Red.Index;
            redStyle.SetFont(font1);
            return redStyle;
        }

        #endregion

        #region 公用区
        private static AppSettingsReader _reader;
        private static AppSettingsReader Reader
        {
            // Created on first use and shared by every static caller.
            get { return _reader ?? (_reader = new AppSettingsReader()); }
        }
        /// <summary>
        /// 读取配置文件中的设置
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">配置文件键</param>
        public static T GetAppSettingValue<T>(string key)
        {
            var defaultValue = default(T);
            // AppSettingsReader.GetValue converts the setting to T and throws an
            // InvalidOperationException when the key is missing.
            var value = Reader.GetValue(key, typeof(T));
            if (value != null)
            {
                defaultValue = (T)value;
            }
            return defaultValue;
        }
        /// <summary>
        /// 取文件后缀判断是否支持
        /// </summary>
        public static bool GetIsCompatible(string filePath)
        {
            string ext = System.IO.Path.GetExtension(filePath);
            // Compares extensions ignoring case, so "a.XLSX" is accepted. A name with no extension
            // gives "" and is rejected. ExcelToEntityList, by contrast, matches extensions
            // case-sensitively.
            return new string[] { ".xls", ".xlsx" }.Count(e => e.Equals(ext, StringComparison.OrdinalIgnoreCase)) > 0;
        }
        #endregion
    }
}

/*
 * Builds legacy .xls workbooks with NPOI from DataTables, column-name arrays, HTML table markup or
 * object lists, and reads .xls or .xlsx sheets back into DataTables or typed entity lists. A
 * finished workbook is either streamed into the current HTTP response, written to a server file or
 * returned as a stream. The template methods instead open an existing workbook and fill fixed
 * cells and growing row lists. Instance exports share a preset style list set by PresetCellStyle.
 * A separate stateful path runs Create, then SetValue, MergeColumn or DrawBorder, then Save over
 * the shared Workbook and Sheet properties.
 */
using NPOI.HSSF.Record;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using Branebex.Common.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;

namespace Branebex.Common.Office
{
    /// <summary>
    /// Instances carry two kinds of state: the preset style list read by the instance export
    /// methods, and the Workbook, Sheet and Path trio that only Create fills in. Static members
    /// touch neither, except for the static template directory loaded once by the static
    /// constructor.
    /// </summary>
    [Obsolete]
    public class NpoiExcelHelper : IDisposable
    {
        /// <summary>
        /// 模板文件储存路径
        /// </summary>
        private static string TemplateFilePath { get; set; }
        /// <summary>
        /// 文件路径
        /// </summary>
        public string FilePath { get; set; }
        /// <summary>
        /// 纯数字正则表达式
        /// </summary>
        private static Regex NumberRegex
        {
            // Matches an optional minus sign, then digits, then an optional fraction ending in a
            // non-zero digit. "12", "007" and "-3.5" match. "3.50", "3.", ".5" and "1e5" do not,
            // so those stay text wherever this decides between number and text. A new Regex object
            // is built on every read of the property.
            get { return new Regex("^-?[0-9]+(\\.[0-9]*[1-9]){0,1}$"); }
        }
        /// <summary>
        /// Runs once, before first use of the type, and reads AppConfig:TempFilePath from an
        /// appsettings.json file in the process's current directory, not the application's base
        /// directory.
        /// </summary>
        static NpoiExcelHelper()
        {
            try
            {
                //路径更替
                var builder = new ConfigurationBuilder()
                    .SetBasePath(Directory.GetCurrentDirectory())  //  设置appsettings.json 文件所在路径
                    .AddJsonFile("appsettings.json");   //引用Nuget程序包 Microsoft.Extensions.Configuration.Json
                var configuration = builder.Build();
                var appConfig = configuration.GetSection("AppConfig");
                // A missing key gives null without an exception. A missing or malformed file
                // throws, and the empty catch swallows it. Either way TemplateFilePath stays null,
                // and CreateFile, Create and EntityListToExcel2003 then build their paths from
                // that null value.
                TemplateFilePath = appConfig.GetValue<string>("TempFilePath");
            }
            catch (Exception)
            {
            }
        }

        #region 通过模版导出
        /// <summary>
        /// 单元格样式
        /// </summary>
        private List<IGrouping<Func<IWorkbook, HSSFCellStyle>, NpoiExcelCellStyle>> _cellStyleListField;
        /// <summary>
        /// 单元格样式
        /// </summary>
        List<IGrouping<Func<IWorkbook, HSSFCellStyle>, NpoiExcelCellStyle>> _cellStyleList
        {
            // The list is created empty on first read. Export methods can therefore project over
            // it even when PresetCellStyle was never called, and they then find no presets.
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
        /// 预设单元格样式
        /// </summary>
        /// <param name="cellStyleList"></param>
        public void PresetCellStyle(List<NpoiExcelCellStyle> cellStyleList)
        {
            // Entries that share one StyleFunc delegate, by delegate equality, form one group.
            // Each export calls that delegate once per workbook and reuses the resulting style for
            // every coordinate in the group. A later call replaces the whole list rather than
            // adding to it.
            _cellStyleList = cellStyleList.GroupBy(x => x.StyleFunc).ToList();
        }

        /// <summary>
        /// 导出excel表格
        /// </summary>
        /// <param name="dtSource">数据源</param>
        /// <param name="CloumnList">列头列表</param>
        /// <param name="HeaderText">文件名</param>
        public void Export(DataTable dtSource, string[] CloumnList, string HeaderText)
        {
            // 为了解决乱码问题
            string fname = HeaderText + ".xls";
            // The MIME type and the attachment disposition make the browser download the bytes
            // written at the end of this method as an .xls file.
            HttpHelper.Current.Response.ContentType = "application/vnd.ms-excel";
            // Firefox gets the raw file name. Other agents get it URL-encoded as UTF-8, so a name
            // such as 报表.xls travels as percent escapes. A request with no User-Agent header
            // yields an empty string here and takes the encoded branch.
            if (HttpHelper.Current.Request.Headers["User-Agent"].ToString().ToLower().IndexOf("firefox") > -1)
            {
                HttpHelper.Current.Response.Headers.Add("Content-Disposition", string.Format("attachment;filename={0}", fname));
            }
            else
            {
                HttpHelper.Current.Response.Headers.Add("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(fname, System.Text.Encoding.UTF8));
            }

            // HSSFWorkbook produces the binary .xls format, which matches the .xls extension and
            // the MIME type set above. DefaultColumnWidth is measured in characters.
            HSSFWorkbook workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Sheet1");
            sheet.DefaultColumnWidth = 15;
            //新建样式
            ICellStyle style1 = workbook.CreateCellStyle();
            style1.BorderBottom = BorderStyle.Thin;
            style1.BorderLeft = BorderStyle.Thin;
            style1.BorderRight = BorderStyle.Thin;
            style1.BorderTop = BorderStyle.Thin;
            style1.Alignment = HorizontalAlignment.Center;
            style1.VerticalAlignment = VerticalAlignment.Center;

            //创建字体
            IFont font1 = workbook.CreateFont();
            font1.FontHeightInPoints = 12;
            font1.IsBold = true;
            // style1 is the bold, centred, bordered fallback for header cells only. Data cells
            // without a preset keep the workbook's default style.
            style1.SetFont(font1);


            //按照指定值存放
            var styleCellList = _cellStyleList.Select(x => new { Style = x.Key(workbook), CellList = x.Select(w => new { w.RowIndex, w.ColumnIndex }).ToList() }).ToList();
            // The header row is written only when column names are given. Data always starts at
            // sheet row 1, so an empty CloumnList leaves row 0 empty. Header cells look up presets
            // with RowIndex -1, which marks the header in this method and in ExportToFile.
            if (CloumnList.Length > 0)
            {
                IRow row = sheet.CreateRow(0);
                for (int i = 0; i < CloumnList.Length; i++)
                {
                    ICell cell = row.CreateCell(i);
                    cell.SetCellValue(CloumnList[i]);
                    // FirstOrDefault takes the first group in list order that names this
                    // coordinate. A coordinate listed under two groups therefore gets the earlier
                    // group's style.
                    var cellStyle = styleCellList.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == i && w.RowIndex == -1));
                    if (cellStyle != null)
                    {
                        cell.CellStyle = cellStyle.Style;
                    }
                    else
                    {
                        cell.CellStyle = style1;
                    }
                }
            }
            if (dtSource.Rows.Count > 0)
            {
                for (int i = 0; i < dtSource.Rows.Count; i++)
                {
                    // Data row i goes to sheet row i+1, but the preset lookup below uses i.
                    // RowIndex 0 thus addresses the first data row, which sits on sheet row 1.
                    IRow row = sheet.CreateRow(i + 1);
                    // Cells follow the DataTable's own column count, independent of how many names
                    // CloumnList held.
                    for (int j = 0; j < dtSource.Columns.Count; j++)
                    {
                        ICell cell = row.CreateCell(j);
                        if (dtSource.Rows[i][j] != "" && dtSource.Rows[i][j] != null)
                        {
                            if (NumberRegex.IsMatch(dtSource.Rows[i][j].ToString()))
                            {
                                cell.SetCellValue(Convert.ToDouble(dtSource.Rows[i][j]));
                            }
                            else
                            {
                                cell.SetCellValue(dtSource.Rows[i][j].ToString());
                            }
                        }
                        else
                        {
                            // Reached for null. The cast yields a null string, which NPOI turns
                            // into a blank cell.
                            cell.SetCellValue(dtSource.Rows[i][j] as string);
                        }
                        // Data cells take only a preset style. There is no fallback here, unlike
                        // the header row.
                        var cellStyle = styleCellList.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == j && w.RowIndex == i));
                        if (cellStyle != null)
                        {
                            cell.CellStyle = cellStyle.Style;
                        }
                    }
                }
            }
            MemoryStream ms = new MemoryStream();
            workbook.Write(ms);
            // GetBuffer avoids copying the stream. Only the first Length bytes are sent, because
            // the underlying buffer can be longer than the data written.
            HttpHelper.Current.Response.Body.Write(ms.GetBuffer(), 0, (int)ms.Length);
            HttpHelper.Current.Response.Body.Flush();
            // Closing the body ends the download, so nothing can be added to this response after
            // the call returns.
            HttpHelper.Current.Response.Body.Close();


        }
        /// <summary>
        /// 导出Excel
        /// </summary>
        /// <param name="dtSource">数据源</param>
        /// <param name="CloumnList">表头列表</param>
        /// <param name="filePath">导出路径</param>
        public string ExportToFile(DataTable dtSource, string[] CloumnList, string filePath)
        {
            // Each call writes a new GUID-named .xls, so repeated exports into the same folder
            // never share a name. Apart from the destination, the sheet is built exactly as in
            // Export above, including the RowIndex -1 header lookup.
            string filename = System.Guid.NewGuid().ToString() + ".xls";
            HSSFWorkbook workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Sheet1");
            sheet.DefaultColumnWidth = 15;
            //新建样式
            ICellStyle style1 = workbook.CreateCellStyle();
            style1.BorderBottom = BorderStyle.Thin;
            style1.BorderLeft = BorderStyle.Thin;
            style1.BorderRight = BorderStyle.Thin;
            style1.BorderTop = BorderStyle.Thin;
            style1.Alignment = HorizontalAlignment.Center;
            style1.VerticalAlignment = VerticalAlignment.Center;
            //创建字体
            IFont font1 = workbook.CreateFont();
            font1.FontHeightInPoints = 12;
            font1.IsBold = true;
            style1.SetFont(font1);
            //按照指定值存放
            var styleCellList = _cellStyleList.Select(x => new { Style = x.Key(workbook), CellList = x.Select(w => new { w.RowIndex, w.ColumnIndex }).ToList() }).ToList();
            if (CloumnList.Length > 0)
            {
                IRow row = sheet.CreateRow(0);
                for (int i = 0; i < CloumnList.Length; i++)
                {
                    ICell cell = row.CreateCell(i);
                    cell.SetCellValue(CloumnList[i]);
                    var cellStyle = styleCellList.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == i && w.RowIndex == -1));
                    if (cellStyle != null)
                    {
                        cell.CellStyle = cellStyle.Style;
                    }
                    else
                    {
                        cell.CellStyle = style1;
                    }
                }
            }
            if (dtSource.Rows.Count > 0)
            {
                for (int i = 0; i < dtSource.Rows.Count; i++)
                {
                    IRow row = sheet.CreateRow(i + 1);
                    for (int j = 0; j < dtSource.Columns.Count; j++)
                    {
                        ICell cell = row.CreateCell(j);
                        if (dtSource.Rows[i][j] != "" && dtSource.Rows[i][j] != null)
                        {
                            if (NumberRegex.IsMatch(dtSource.Rows[i][j].ToString()))
                            {
                                cell.SetCellValue(Convert.ToDouble(dtSource.Rows[i][j]));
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
                        var cellStyle = styleCellList.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == j && w.RowIndex == i));
                        if (cellStyle != null)
                        {
                            cell.CellStyle = cellStyle.Style;
                        }
                    }
                }
            }

            // filePath must name an existing directory. The file goes directly inside it.
            string fullPath = System.IO.Path.Combine(filePath, filename);
            FileStream fileStream = new FileStream(fullPath, FileMode.Append, FileAccess.Write);
            workbook.Write(fileStream);
            fileStream.Flush();
            fileStream.Close();
            // Only the generated name is returned, not fullPath. Callers join it with filePath
            // themselves to reach the file.
            return filename;
        }
        /// <summary>
        /// 导出表格
        /// </summary>
        /// <param name="html">表格数据</param>
        /// <param name="HeaderText">表格名称</param>
        public void ExportTable(string html, string HeaderText = null)
        {
            // 为了解决乱码问题
            string fname = HeaderText + ".xls";
            HttpHelper.Current.Response.ContentType = "application/vnd.ms-excel";
            // File-name handling matches Export. A null HeaderText gives the name ".xls", because
            // concatenating null yields an empty string.
            if (HttpHelper.Current.Request.Headers["User-Agent"].ToString().ToLower().IndexOf("firefox") > -1)
            {
                HttpHelper.Current.Response.Headers.Add("Content-Disposition", string.Format("attachment;filename={0}", fname));
            }
            else
            {
                HttpHelper.Current.Response.Headers.Add("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(fname, System.Text.Encoding.UTF8));
            }

            // Each <tr>…</tr> match becomes one sheet row, in document order, counted from 0.
            // [\s\S]*? lets a row span several lines and stops at the first closing </tr> it
            // meets.
            MatchCollection Rows = Regex.Matches(html, @"<tr[^>]*>[\s\S]*?<\/tr>", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);

            #region 使用NPOI把Table转换成excel……
            //定义表对象与行对象，同时用DataSet对其值进行初始化

            HSSFWorkbook workbook = new HSSFWorkbook();
            HSSFSheet sheet = (HSSFSheet)workbook.CreateSheet("Sheet1");

            //新建样式
            ICellStyle style1 = workbook.CreateCellStyle();
            style1.BorderBottom = BorderStyle.Thin;
            style1.BorderLeft = BorderStyle.Thin;
            style1.BorderRight = BorderStyle.Thin;
            style1.BorderTop = BorderStyle.Thin;
            style1.Alignment = HorizontalAlignment.Center;
            style1.VerticalAlignment = VerticalAlignment.Center;
            //创建字体
            IFont font1 = workbook.CreateFont();
            font1.FontHeightInPoints = 12;
            font1.IsBold = true;
            style1.SetFont(font1);
            // Presets here are looked up with i, the tr index, which equals the sheet row because
            // this method adds no header offset.
            var styleCellList = _cellStyleList.Select(x => new { Style = x.Key(workbook), CellList = x.Select(w => new { w.RowIndex, w.ColumnIndex }).ToList() }).ToList();
            for (int i = 0; i < Rows.Count; i++)
            {
                // The row is created even when none of its tds match the pattern below, so such a
                // tr still occupies a sheet row.
                HSSFRow dataRow = (HSSFRow)sheet.CreateRow(i);
                //取得当前行td
                // Cell index j counts the <td> matches in this row. It is used only for looking up
                // preset styles.
                MatchCollection Cols = Regex.Matches(Rows[i].Value, @"<td[^>]*>[\s\S]*?<\/td>", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
                for (int j = 0; j < Cols.Count; j++)
                {
                    var cellStyle = styleCellList.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == j && w.RowIndex == i));
                    // A td is used only when its opening tag carries rowspan, colspan, row and col
                    // attributes in that order, each double-quoted, with col last before '>'. The
                    // value runs from that '>' to '</td>' and must sit on one line, because '.'
                    // does not match newlines. Any td not fitting this pattern is skipped and
                    // creates no cell.
                    Match m = Regex.Match(Cols[j].Value, @"<td.*?rowspan=""(?<row>.*?)"".*?colspan=""(?<col>.*?)"".*?row=""(?<row1>.*?)"".*?col=""(?<col1>.*?)"">(?<value>.*?)<\/td>", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
                    if (m.Success)
                    {
                        //取得列与行,合并开始位置
                        int rowSpan = Convert.ToInt32(m.Groups["row"].Value);
                        int colSpan = Convert.ToInt32(m.Groups["col"].Value);
                        int startRow = Convert.ToInt32(m.Groups["row1"].Value);
                        // row and col are absolute sheet coordinates taken from the markup, not
                        // from the tr and td positions. col decides which column the cell lands in
                        // on the current row.
                        int startCol = Convert.ToInt32(m.Groups["col1"].Value);
                        string value = m.Groups["value"].Value;
                        if (colSpan == 1)
                        {
                            //生成excel行与列
                            HSSFCell dataCell = (HSSFCell)dataRow.CreateCell(startCol);

                            dataCell.SetCellValue(value);
                            if (cellStyle != null)
                            {
                                dataCell.CellStyle = cellStyle.Style;
                            }
                            else
                            {
                                dataCell.CellStyle = style1;
                            }
                            if (value.Length > 0)
                            {
                                // The width grows with the text length: 10 characters give 10*25/6
                                // = 41 in integer division. It is set as 41*256, because
                                // SetColumnWidth counts in 1/256 of a character width. The last
                                // single-column cell written to a column decides that column's
                                // width.
                                int width = value.Length * 25 / 6;
                                if (width > 255) width = 250;
                                sheet.SetColumnWidth(startCol, width * 256);
                            }
                        }
                        else if (colSpan == 0)
                        {
                            HSSFCell dataCell = (HSSFCell)dataRow.CreateCell(startCol);
                            dataCell.SetCellValue(value);
                            if (cellStyle != null)
                            {
                                dataCell.CellStyle = cellStyle.Style;
                            }
                            else
                            {
                                dataCell.CellStyle = style1;
                            }
                        }
                        //处理行号 或 列数大于一时进行合并操作
                        if (rowSpan > 1 || colSpan > 1)
                        {
                            int firstRow = 0;
                            int lastRow = 0;
                            int firstCol = 0;
                            int lastCol = 0;
                            if (rowSpan > 1)
                            {
                                // For a row span the region starts at the markup's row attribute,
                                // not at the current tr. Only the current row's cells are filled
                                // here. The other rows of the region get cells only if their own
                                // tds create them.
                                firstRow = startRow;
                                lastRow = firstRow + rowSpan - 1;
                            }
                            else
                            {
                                firstRow = lastRow = i;
                            }
                            if (colSpan > 1)
                            {
                                firstCol = startCol;
                                int cl = startCol + colSpan;
                                for (; startCol < cl; startCol++)
                                {
                                    // Every spanned cell receives the same value and style, so the
                                    // merged area shows one consistent border and the value
                                    // survives whichever cell Excel keeps.
                                    HSSFCell dataCell = (HSSFCell)dataRow.CreateCell(startCol);
                                    dataCell.SetCellValue(value);
                                    if (cellStyle != null)
                                    {
                                        dataCell.CellStyle = cellStyle.Style;
                                    }
                                    else
                                    {
                                        dataCell.CellStyle = style1;
                                    }
                                }
                                // startCol was advanced past the span by the loop, so the last merged
                                // column is startCol - 1.
                                lastCol = startCol - 1;
                            }
                            else
                            {
                                // With colspan 0 or 1 the region is one column wide, at the
                                // unchanged startCol.
                                lastCol = firstCol = startCol;
                            }

                            sheet.AddMergedRegion(new CellRangeAddress(firstRow, lastRow, firstCol, lastCol));
                        }
                    }
                }

            }
            #endregion
            MemoryStream ms = new MemoryStream();
            workbook.Write(ms);
            // The workbook is sent the same way as in Export: the buffer is bounded by Length,
            // then the body is flushed and closed.
            HttpHelper.Current.Response.Body.Write(ms.GetBuffer(), 0, (int)ms.Length);
            HttpHelper.Current.Response.Body.Flush();
            HttpHelper.Current.Response.Body.Close();
        }


        #endregion
        #region DataTableToExcel
        /// <summary>
        /// 表格导出excel(动态导出excel)
        /// </summary>
        /// <param name="dtSource">要导出的表格数据</param>
        /// <param name="fileName">导出文件名</param>
        public void Export(DataTable dtSource, string fileName = null)
        {
            // A null name becomes a GUID, and ".xls" is always appended.
            fileName = fileName ?? System.Guid.NewGuid().ToString();
            fileName = fileName + ".xls";
            HttpHelper.Current.Response.ContentType = "application/vnd.ms-excel";
            // The name is passed through HttpUtility.UrlPathEncode for every browser, without the
            // Firefox branch used by the other response exports.
            HttpHelper.Current.Response.Headers.Add("Content-Disposition", string.Format("attachment;filename={0}", HttpUtility.UrlPathEncode(fileName)));

            HSSFWorkbook workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Sheet1");
            sheet.DefaultColumnWidth = 15;
            //新建样式
            ICellStyle style1 = workbook.CreateCellStyle();
            // This export and both SaveInServer overloads use medium borders on header cells. The
            // other builders use thin ones.
            style1.BorderBottom = BorderStyle.Medium;
            style1.BorderLeft = BorderStyle.Medium;
            style1.BorderRight = BorderStyle.Medium;
            style1.BorderTop = BorderStyle.Medium;
            style1.Alignment = HorizontalAlignment.Center;
            style1.VerticalAlignment = VerticalAlignment.Center;
            //创建字体
            IFont font1 = workbook.CreateFont();
            font1.FontHeightInPoints = 12;
            font1.IsBold = true;
            style1.SetFont(font1);
            var styleCellList = _cellStyleList.Select(x => new { Style = x.Key(workbook), CellList = x.Select(w => new { w.RowIndex, w.ColumnIndex }).ToList() }).ToList();
            if (dtSource.Columns.Count > 0)
            {
                IRow row = sheet.CreateRow(0);
                for (int i = 0; i < dtSource.Columns.Count; i++)
                {
                    ICell cell = row.CreateCell(i);
                    cell.SetCellValue(dtSource.Columns[i] != null ? dtSource.Columns[i].ToString() : "");
                    // Header presets here use RowIndex 0, and data lookups below use the data
                    // index i. A preset at RowIndex 0 therefore matches both the header cell and
                    // the first data row.
                    var cellStyle = styleCellList.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == i && w.RowIndex == 0));
                    if (cellStyle != null)
                    {
                        cell.CellStyle = cellStyle.Style;
                    }
                    else
                    {
                        cell.CellStyle = style1;
                    }
                }
            }

            if (dtSource.Rows.Count > 0)
            {
                for (int i = 0; i < dtSource.Rows.Count; i++)
                {
                    IRow row = sheet.CreateRow(i + 1);
                    for (int j = 0; j < dtSource.Columns.Count; j++)
                    {
                        ICell cell = row.CreateCell(j);
                        // Every value is written as text here. There is no NumberRegex check, so
                        // numeric columns come out as strings.
                        if (dtSource.Rows[i][j] != null && dtSource.Rows[i][j] != "")
                        {
                            cell.SetCellValue(dtSource.Rows[i][j].ToString());
                        }
                        else
                        {
                            cell.SetCellValue(dtSource.Rows[i][j] as string);
                        }
                        var cellStyle = styleCellList.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == j && w.RowIndex == i));
                        if (cellStyle != null)
                        {
                            cell.CellStyle = cellStyle.Style;
                        }
                    }
                }
            }
            MemoryStream ms = new MemoryStream();
            workbook.Write(ms);
            HttpHelper.Current.Response.Body.Write(ms.GetBuffer(), 0, (int)ms.Length);
            HttpHelper.Current.Response.Body.Flush();
            HttpHelper.Current.Response.Body.Close();
        }

        /// <summary>
        /// 表格导出excel(流)
        /// </summary>
        /// <param name="dtSource">要导出的表格数据</param>
        /// <param name="cellStyleList">单元格样式</param>
        public static Task<Stream> TableToExcelSteams(DataTable dtSource, List<NpoiCellStyle> cellStyleList = null)
        {
            // This method is static and independent of the preset list. Styles come only from the
            // cellStyleList argument, and columns default to a width of 30 characters.
            HSSFWorkbook workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Sheet1");
            sheet.DefaultColumnWidth = 30;
            //新建样式
            ICellStyle style1 = workbook.CreateCellStyle();
            style1.BorderBottom = BorderStyle.Thin;
            style1.BorderLeft = BorderStyle.Thin;
            style1.BorderRight = BorderStyle.Thin;
            style1.BorderTop = BorderStyle.Thin;
            style1.Alignment = HorizontalAlignment.Center;
            style1.VerticalAlignment = VerticalAlignment.Center;

            //创建字体
            IFont font1 = workbook.CreateFont();
            font1.FontHeightInPoints = 12;
            font1.IsBold = true;
            style1.SetFont(font1);

            // The caller's styles belong to another workbook, so each is copied into this one once.
            var ownStyles = new Dictionary<ICellStyle, ICellStyle>();
            // Keyed by the caller's style object. The first use clones it into this workbook with
            // CloneStyleFrom and caches the copy, so later cells reuse that one copy instead of
            // each adding a style.
            ICellStyle OwnStyle(ICellStyle style)
            {
                if (!ownStyles.TryGetValue(style, out ICellStyle own))
                {
                    own = workbook.CreateCellStyle();
                    own.CloneStyleFrom(style);
                    ownStyles[style] = own;
                }
                return own;
            }

            if (dtSource.Columns.Count > 0)
            {
                IRow row = sheet.CreateRow(0);
                for (int i = 0; i < dtSource.Columns.Count; i++)
                {
                    ICell cell = row.CreateCell(i);
                    cell.SetCellValue(dtSource.Columns[i].ColumnName);
                    // Without a list, or for header cells with no match at RowIndex 0, style1
                    // applies.
                    if (cellStyleList != null)
                    {
                        var cellStyle = cellStyleList.FirstOrDefault(w => w.RowIndex == 0 && w.ColIndex == i);
                        if (cellStyle != null)
                        {
                            cell.CellStyle = OwnStyle(cellStyle.cellStyle);
                        }
                        else
                        {
                            cell.CellStyle = style1;
                        }
                    }
                    else
                    {
                        cell.CellStyle = style1;
                    }
                }
            }

            if (dtSource.Rows.Count > 0)
            {
                for (int i = 0; i < dtSource.Rows.Count; i++)
                {
                    IRow dr = sheet.CreateRow(i + 1);
                    for (int j = 0; j < dtSource.Columns.Count; j++)
                    {
                        ICell cell = dr.CreateCell(j);
                        cell.CellStyle.WrapText = true;
                        // DBNull returns "" from ToString and so falls to the else branch, where
                        // the cast gives null and the cell stays blank.
                        if (dtSource.Rows[i][j] != null && dtSource.Rows[i][j].ToString() != "")
                        {
                            if (NumberRegex.IsMatch(dtSource.Rows[i][j].ToString()))
                            {
                                cell.SetCellValue(Convert.ToDouble(dtSource.Rows[i][j]));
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
                        if (cellStyleList != null)
                        {
                            // Data lookups use the data index i, so RowIndex 0 matches both the
                            // header and the first data row, as in the instance exports.
                            var cellStyle = cellStyleList.FirstOrDefault(w => w.RowIndex == i && w.ColIndex == j);
                            if (cellStyle != null)
                            {
                                cell.CellStyle = OwnStyle(cellStyle.cellStyle);
                            }
                        }
                    }
                }
            }

            MemoryStream ms = new MemoryStream();
            workbook.Write(ms);
            workbook.Close();
            // The workbook is closed after writing, and the stream is rewound so the caller reads
            // it from the start. Task.FromResult returns an already completed task, so all work
            // has run before the method returns.
            ms.Position = 0;
            return Task.FromResult(ms as Stream);
        }
        #region Excel导入DataTable

        /// <summary>
        /// Excel导入DataTable
        /// </summary>
        /// <param name="FilePath">要读取的Excel文件及其路径</param>
        /// <returns>返回读取的数据表</returns>
        public DataTable Import(string FilePath)
        {
            // Reads only the first sheet and returns every row, including row 0, as data under
            // columns named "0", "1" and so on.
            DataTable dtResult = new DataTable();
            HSSFWorkbook workbook = new HSSFWorkbook(System.IO.File.Open(FilePath, System.IO.FileMode.Open));
            var sheet = workbook.GetSheetAt(0);
            // LastRowNum is zero-based, so +1 gives the row count. A sheet whose last row has
            // index 9 yields 10 rows.
            int numOfRows = sheet.LastRowNum + 1;
            // Column count comes from the physical cells of row 0. Rows run to the last one, so a
            // blank row in the middle comes through as an empty row.
            int numOfCells = sheet.GetRow(0).PhysicalNumberOfCells;
            // Any error ends reading and reaches the caller.
            try
            {
                // Physical cells skip gaps. A header row with cells only in A and C counts 2, so
                // columns 0 and 1 are read: B comes back empty and C is dropped.
                for (int i = 0; i < numOfCells; i++)
                    dtResult.Columns.Add(i.ToString());
                for (int j = 0; j < numOfRows; j++)
                {
                    DataRow dr = dtResult.NewRow();
                    for (int k = 0; k < numOfCells; k++)
                    {
                        // The cell object itself is assigned. A missing cell or row gives null,
                        // which the DataRow stores as DBNull.
                        dr[k] = sheet.GetRow(j)?.GetCell(k);
                    }
                    dtResult.Rows.Add(dr);
                }
            }
            catch
            {
                throw;
            }
            sheet = null;
            workbook = null;
            return dtResult;
        }


        #endregion
        #region Excel导入DataTable 以第一行为列

        /// <summary>
        /// Excel导入DataTable
        /// </summary>
        /// <param name="FilePath">要读取的Excel文件及其路径</param>
        /// <returns>返回读取的数据表</returns>
        public DataTable ImpotColumns(string FilePath)
        {
            DataTable dtResult = new DataTable();
            // Same reading rules as Import, except that row 0 becomes the column names instead of
            // a data row.
            HSSFWorkbook workbook = new HSSFWorkbook(System.IO.File.Open(FilePath, System.IO.FileMode.Open));
            var sheet = workbook.GetSheetAt(0);
            int numOfRows = sheet.LastRowNum + 1;
            // Row 0 supplies the column names, taken as the cells' text; a blank one gets a default
            // name. A duplicate name throws and reaches the caller.
            int numOfCells = sheet.GetRow(0).PhysicalNumberOfCells;
            try
            {
                for (int i = 0; i < numOfCells; i++)
                {
                    DataColumn dc = new DataColumn(sheet.GetRow(0).GetCell(i)?.ToString());
                    dtResult.Columns.Add(dc);
                }
                // Data starts at row 1 because row 0 supplied the names. Each data row keeps
                // exactly numOfCells values, and cells to the right of that are ignored.
                for (int j = 1; j < numOfRows; j++)
                {
                    DataRow dr = dtResult.NewRow();
                    for (int k = 0; k < numOfCells; k++)
                    {
                        dr[k] = sheet.GetRow(j)?.GetCell(k);
                    }
                    dtResult.Rows.Add(dr);
                }
            }
            catch
            {
                throw;
            }
            sheet = null;
            workbook = null;
            return dtResult;
        }


        #endregion
        #region Excel导入DataSet

        /// <summary>
        /// Excel导入Dataset
        /// </summary>
        /// <param name="FilePath">要读取的Excel文件及其路径</param>
        /// <returns>返回包含多个表的数据集</returns>
        public DataSet ImpotAllExcel(string FilePath)
        {
            DataSet ds = new DataSet();
            // Every sheet is read in workbook order. Each sheet's own row 0 supplies its column
            // names and its own physical cell count.
            HSSFWorkbook workbook = new HSSFWorkbook(System.IO.File.Open(FilePath, System.IO.FileMode.Open));
            // One DataTable per sheet, named after the sheet. A sheet that fails to read fails the
            // whole import.
            for (int sheetnum = 0; sheetnum < workbook.NumberOfSheets; sheetnum++)
            {
                var sheet = workbook.GetSheetAt(sheetnum);
                DataTable dtResult = new DataTable(sheet.SheetName);
                int numOfRows = sheet.LastRowNum + 1;
                // An empty sheet gives an empty table.
                int numOfCells = sheet.GetRow(0)?.PhysicalNumberOfCells ?? 0;
                try
                {
                    for (int i = 0; i < numOfCells; i++)
                    {
                        DataColumn dc = new DataColumn(sheet.GetRow(0).GetCell(i)?.ToString());
                        dtResult.Columns.Add(dc);
                    }
                    for (int j = 1; j < numOfRows; j++)
                    {
                        // A row never written in the sheet gives null, and every column of that
                        // data row is left unset.
                        var row = sheet.GetRow(j);
                        DataRow dr = dtResult.NewRow();
                        for (int k = 0; k < numOfCells; k++)
                        {
                            dr[k] = row?.GetCell(k);
                        }
                        dtResult.Rows.Add(dr);
                    }
                }
                catch
                {
                    throw;
                }
                sheet = null;
                ds.Tables.Add(dtResult);
            }
            workbook = null;
            return ds;
        }
        #endregion
        /// <summary>
        /// 流到文件
        /// </summary>
        /// <param name="fileStream"></param>
        /// <param name="filePath"></param>
        public void SaveAs(System.IO.Stream fileStream, string filePath)
        {
            // Copies the source from its current position to its end into filePath, replacing any
            // existing file, in 4096-byte chunks. Both streams are closed afterwards, including
            // the one the caller passed in, so the caller cannot reuse it.
            FileStream fileStream1 = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
            int bufferSize = 4096;
            byte[] bytes = new byte[bufferSize];
            int readSize = 0;
            while ((readSize = fileStream.Read(bytes, 0, bufferSize)) > 0)
            {
                fileStream1.Write(bytes, 0, readSize);
            }
            fileStream1.Close();
            fileStream.Close();
            fileStream1.Dispose();
            fileStream.Dispose();
        }
        /// <summary>
        /// 模板导出
        /// </summary>
        /// <param name="templateFileStream"></param>
        /// <param name="pageItems"></param>
        public MemoryStream ExportToTemplate(Stream templateFileStream, List<PageItem> pageItems)
        {
            IWorkbook wk;
            try
            {
                // The .xlsx reader is tried first. If it throws, the stream is rewound and read as
                // .xls, so the stream must be seekable. A stream in neither format fails in the
                // second constructor and the exception reaches the caller.
                wk = new XSSFWorkbook(templateFileStream);
            }
            catch
            {
                templateFileStream.Position = 0;
                wk = new HSSFWorkbook(templateFileStream);
            }
            //设置sheet个数
            for (int i = 1; i < pageItems.Count; i++)
            {
                // Sheet 0 is the master. For N pages it is copied N-1 times as "Sheet2" to
                // "SheetN", always from sheet 0, and before any filling, so every copy starts from
                // the untouched template. Page k then fills sheet index k, which lines up with
                // these copies only when the template holds a single sheet.
                var srcSheet = wk.GetSheetAt(0);
                srcSheet.CopyTo(wk, "Sheet" + (i + 1), true, true);
            }
            int sheetIndex = 0;
            pageItems.ForEach(x =>
            {
                //每次写入行数位移
                int offset = 0;
                // sheetIndex is captured by the lambda and advanced after each page, giving page
                // order equals sheet order.
                ISheet sheet = wk.GetSheetAt(sheetIndex);
                foreach (CellItem item in x.CellItemList)
                {

                    // Fixed cells must already exist in the template. GetRow or GetCell returns
                    // null for a missing one, and the call on it then throws.
                    ICell cell = sheet.GetRow(item.Row).GetCell(item.Col);
                    cell.SetCellValue(item.Value);
                }
                foreach (ListItem item in x.ListItemList)
                {
                    // offset counts rows inserted by earlier lists on this sheet and moves later
                    // lists down. Example: list A at StartRow 5 with 3 value rows fills rows 5–7
                    // and leaves offset 2, so list B at StartRow 10 is written from row 12.
                    int row = item.StartRow + offset;
                    string[][] values = item.Values;

                    for (int i = 0; i < values.Length; row++, i++)
                    {
                        string[] snValues = values[i];
                        // The first value row is written into the template row in place. Each
                        // later row is made by CopyRow from the row just above, so it inherits
                        // that row's styles. Columns not written for this row keep the copied
                        // contents.
                        if (row != item.StartRow + offset)
                        {
                            sheet.CopyRow(row - 1, row);
                            offset++;
                        }
                        IRow excelRow = sheet.GetRow(row);
                        //控制列
                        for (int snCol = 0; snCol < snValues.Length; snCol++)
                        {
                            int col = item.StartColumn + snCol;
                            // Only StartColumn through EndColumn are filled. With StartColumn 1
                            // and EndColumn 3, a value row of 5 strings writes columns 1–3 and
                            // drops the last two.
                            if (col > item.EndColumn) break;
                            string value = snValues[snCol];
                            // The cell is taken by its column number, and created where the
                            // template row has none.
                            ICell cell = excelRow.GetCell(col) ?? excelRow.CreateCell(col);
                            cell.SetCellValue(value);
                        }
                    }
                }
                sheetIndex++;
            });
            // The stream is returned as written, without rewinding it.
            MemoryStream ms = new MemoryStream();
            wk.Write(ms);
            ms.Flush();
            return ms;
        }
        /// <summary>
        /// 模板导出
        /// </summary>
        /// <param name="templateFileStream"></param>
        /// <param name="cellItems"></param>
        /// <param name="listItems"></param>
        /// <param name="sheetIndex"></param>
        public MemoryStream ExportToTemplate(Stream templateFileStream, List<CellItem> cellItems, List<ListItem> listItems, int sheetIndex = 0)
        {
            // offset is declared once for the whole call, since this overload fills a single
            // sheet.
            int offset = 0;
            IWorkbook wk;
            try
            {
                wk = new XSSFWorkbook(templateFileStream);
            }
            catch
            {
                templateFileStream.Position = 0;
                wk = new HSSFWorkbook(templateFileStream);
            }
            // Only the sheet at sheetIndex is filled. Other sheets in the template are written
            // back unchanged.
            var sheet = wk.GetSheetAt(sheetIndex);
            foreach (var item in cellItems)
            {
                // As in the page-based overload, the target row and cell must exist in the
                // template.
                sheet.GetRow(item.Row).GetCell(item.Col).SetCellValue(item.Value);
            }
            foreach (ListItem item in listItems)
            {
                int row = item.StartRow + offset;
                string[][] values = item.Values;

                for (int i = 0; i < values.Length; row++, i++)
                {
                    string[] snValues = values[i];
                    if (row != item.StartRow + offset)
                    {
                        var newRow = sheet.CopyRow(row - 1, row);
                        // Unlike the page-based overload, every cell of a copied row is cleared to
                        // an empty string first. Contents of the row above therefore never carry
                        // into a new list row, while its styles still do.
                        newRow.Cells.ForEach(cell => cell.SetCellValue(""));
                        offset++;
                    }
                    IRow excelRow = sheet.GetRow(row);
                    //控制列
                    for (int snCol = 0; snCol < snValues.Length; snCol++)
                    {
                        int col = item.StartColumn + snCol;
                        if (col > item.EndColumn) break;
                        string value = snValues[snCol];
                        ICell cell = excelRow.GetCell(col) ?? excelRow.CreateCell(col);
                        cell.SetCellValue(value);
                    }
                }
            }
            MemoryStream ms = new MemoryStream();
            wk.Write(ms);
            return ms;
        }
        /// <summary>
        /// 根据传入的列名生成表格
        /// </summary>
        /// <param name="Columns">列名</param>
        public String CreateFile(string[] Columns)
        {
            // The GUID name is appended directly to the mapped template directory with no
            // separator added between them.
            string FilePath = HttpHelper.MapPath(TemplateFilePath) + Guid.NewGuid().ToString() + ".xls";
            //新建工作簿
            try
            {
                HSSFWorkbook book = new HSSFWorkbook();
                //新建表
                ISheet sheet = book.CreateSheet("sheet1");
                //第一行
                IRow row = sheet.CreateRow(0);
                for (int i = 0; i < Columns.Length; i++)
                {
                    ICell cell = row.CreateCell(i);
                    cell.SetCellValue(Columns[i]);
                }
                // FileMode.Create replaces any existing file of the same name. The returned value
                // is the physical path just written.
                FileStream file = new FileStream(FilePath, System.IO.FileMode.Create);
                book.Write(file);
                file.Dispose();
                book = null;
                return FilePath;
            }
            catch (Exception e)
            {
                // A failure reaches the caller; no path is returned.
                throw;
            }
        }
        /// <summary>
        /// 将指定的Table存入指定的路径中
        /// </summary>
        /// <param name="dtSource">数据源</param>
        /// <param name="filpath">文件储存路径</param>
        public void SaveInServer(DataTable dtSource, string filpath)
        {
            // Builds the same sheet as the DataTable Export overload, with medium-border headers,
            // text-only values and RowIndex 0 header presets, but writes it to filpath instead of
            // the response.
            HSSFWorkbook workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Sheet1");
            sheet.DefaultColumnWidth = 15;
            //新建样式
            ICellStyle style1 = workbook.CreateCellStyle();
            style1.BorderBottom = BorderStyle.Medium;
            style1.BorderLeft = BorderStyle.Medium;
            style1.BorderRight = BorderStyle.Medium;
            style1.BorderTop = BorderStyle.Medium;
            style1.Alignment = HorizontalAlignment.Center;
            style1.VerticalAlignment = VerticalAlignment.Center;
            //创建字体
            IFont font1 = workbook.CreateFont();
            font1.FontHeightInPoints = 12;
            font1.IsBold = true;
            style1.SetFont(font1);
            //按照指定值存放
            var styleCellList = _cellStyleList.Select(x => new { Style = x.Key(workbook), CellList = x.Select(w => new { w.RowIndex, w.ColumnIndex }).ToList() }).ToList();
            if (dtSource.Columns.Count > 0)
            {
                IRow row = sheet.CreateRow(0);
                for (int i = 0; i < dtSource.Columns.Count; i++)
                {
                    ICell cell = row.CreateCell(i);
                    cell.SetCellValue(dtSource.Columns[i] != null ? dtSource.Columns[i].ToString() : "");
                    var cellStyle = styleCellList.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == i && w.RowIndex == 0));
                    if (cellStyle != null)
                    {
                        cell.CellStyle = cellStyle.Style;
                    }
                    else
                    {
                        cell.CellStyle = style1;
                    }
                }
            }

            if (dtSource.Rows.Count > 0)
            {
                for (int i = 0; i < dtSource.Rows.Count; i++)
                {
                    IRow row = sheet.CreateRow(i + 1);
                    for (int j = 0; j < dtSource.Columns.Count; j++)
                    {
                        ICell cell = row.CreateCell(j);
                        if (dtSource.Rows[i][j] != null && dtSource.Rows[i][j] != "")
                        {
                            cell.SetCellValue(dtSource.Rows[i][j].ToString());
                        }
                        else
                        {
                            cell.SetCellValue(dtSource.Rows[i][j] as string);
                        }
                        var cellStyle = styleCellList.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == j && w.RowIndex == i));
                        if (cellStyle != null)
                        {
                            cell.CellStyle = cellStyle.Style;
                        }
                    }
                }
            }
            // FileMode.Create overwrites an existing file at filpath.
            FileStream file = new FileStream(filpath, System.IO.FileMode.Create);
            workbook.Write(file);
            file.Dispose();
            workbook = null;

        }
        /// <summary>
        /// 将指定的DataSet存入指定路径中
        /// </summary>
        /// <param name="dsSource">数据源</param>
        /// <param name="filpath">文件路径</param>
        public void SaveInServer(DataSet dsSource, string filpath)
        {
            // Each table becomes its own sheet, named after TableName, in the DataSet's table
            // order.
            HSSFWorkbook workbook = new HSSFWorkbook();
            foreach (DataTable dt in dsSource.Tables)
            {
                ISheet sheet = workbook.CreateSheet(dt.TableName);
                sheet.DefaultColumnWidth = 15;
                //新建样式
                ICellStyle style1 = workbook.CreateCellStyle();
                // A separate header style and font are created for each table, so a DataSet with 3
                // tables adds 3 such styles to the workbook.
                style1.BorderBottom = BorderStyle.Medium;
                style1.BorderLeft = BorderStyle.Medium;
                style1.BorderRight = BorderStyle.Medium;
                style1.BorderTop = BorderStyle.Medium;
                style1.Alignment = HorizontalAlignment.Center;
                style1.VerticalAlignment = VerticalAlignment.Center;
                //创建字体
                IFont font1 = workbook.CreateFont();
                font1.FontHeightInPoints = 12;
                font1.IsBold = true;
                style1.SetFont(font1);
                //按照指定值存放
                var styleCellList = _cellStyleList.Select(x => new { Style = x.Key(workbook), CellList = x.Select(w => new { w.RowIndex, w.ColumnIndex }).ToList() }).ToList();
                // The preset list is turned into styles again for every sheet. The same
                // coordinates therefore apply on every sheet, and each StyleFunc runs once per
                // table.
                if (dt.Columns.Count > 0)
                {
                    IRow row = sheet.CreateRow(0);
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        ICell cell = row.CreateCell(i);
                        cell.SetCellValue(dt.Columns[i] != null ? dt.Columns[i].ToString() : "");
                        var cellStyle = styleCellList.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == i && w.RowIndex == 0));
                        if (cellStyle != null)
                        {
                            cell.CellStyle = cellStyle.Style;
                        }
                        else
                        {
                            cell.CellStyle = style1;
                        }
                    }
                }

                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        IRow row = sheet.CreateRow(i + 1);
                        for (int j = 0; j < dt.Columns.Count; j++)
                        {
                            ICell cell = row.CreateCell(j);
                            if (dt.Rows[i][j] != null && dt.Rows[i][j] != "")
                            {
                                cell.SetCellValue(dt.Rows[i][j].ToString());
                            }
                            else
                            {
                                cell.SetCellValue(dt.Rows[i][j] as string);
                            }
                            var cellStyle = styleCellList.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == j && w.RowIndex == i));
                            if (cellStyle != null)
                            {
                                cell.CellStyle = cellStyle.Style;
                            }
                        }
                    }
                }
            }
            FileStream file = new FileStream(filpath, System.IO.FileMode.Create);
            workbook.Write(file);
            file.Dispose();
            workbook = null;

        }

        /// <summary>
        /// 把List<T>转换为DataTable的方法  （注意：T必须定义为 public）
        /// </summary>
        /// <typeparam name="T">反射类型</typeparam>
        /// <param name="items">数据集合</param>
        /// <returns>返回 DataTable</returns>
        public static DataTable ToDataTable<T>(List<T> items)
        {
            //创建一个属性的列表
            DataTable dtReturn = new DataTable(typeof(T).Name);
            // Only public instance properties are considered, in the order reflection returns
            // them, and each becomes a column named after the property.
            System.Reflection.PropertyInfo[] ProArry = typeof(T).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            //创建属性的名称和类型的自动对应关系
            foreach (System.Reflection.PropertyInfo pi in ProArry)
            {

                // A property gets a column only when GetDefault returns non-null for its type. For
                // int? the column type is int, because Nullable.GetUnderlyingType unwraps it. Guid
                // and object properties get no column.
                if (GetDefault(pi.PropertyType.FullName) != null)
                {
                    //把属性名称和类型保存到datatable里边去
                    //这格写明属性的类型，不然当属性是int等非字符串类型时添加数据时会报错。
                    dtReturn.Columns.Add(pi.Name, Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType);
                }
            }
            foreach (T item in items)
            {
                // Null items are skipped, so the table can hold fewer rows than the list has
                // items.
                if (item != null)
                {
                    //创建DataRow
                    DataRow newRow = dtReturn.NewRow();
                    //遍历ProArry集合 属性名的集合，object.GetType()反射类型
                    foreach (System.Reflection.PropertyInfo pi in ProArry)
                    {
                        if (GetDefault(pi.PropertyType.FullName) != null)
                        {
                            //把对象的属性名和值添加到行集合中
                            newRow[pi.Name] = pi.GetValue(item, null) ?? GetDefault(pi.PropertyType.FullName);
                        }
                    }
                    dtReturn.Rows.Add(newRow);
                }
            }
            return dtReturn;
        }
        /// <summary>
        /// 给定属性名、属性类型，返回默认值
        /// </summary>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public static object GetDefault(string dataType)
        {
            // Types are matched by substring of the full type name, which lets nullable types
            // match too: the full name of Nullable<int> contains "Int32". Guid, Object and every
            // unlisted type give null, which ToDataTable reads as "no column". The listed integer
            // types give a boxed int 0.
            if (dataType.Contains("System.String"))
                return string.Empty;
            else if (dataType.Contains("System.Boolean"))
                return false;
            else if (dataType.Contains("System.Decimal"))
                return 0d;
            else if (dataType.Contains("System.DateTime"))
                return DateTime.MinValue;
            else if (dataType.Contains("System.Int64") || dataType.Contains("System.Int16"))
                return 0;
            else if (dataType.Contains("Int32"))
                return 0;
            else if (dataType.Contains("System.Guid"))
                return null;
            else if (dataType.Contains("System.Object"))
                return null;
            return null;
        }
        #endregion
        #region ExcelHelper

        /// <summary>
        /// 文件保存路径
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// EXCEL工作簿（Excel工作簿为最大单位，可含一至多个Excel工作表）
        /// </summary>
        internal HSSFWorkbook Workbook { get; set; }

        /// <summary>
        /// Workbook and Sheet are set only by Create. CreateStyle, SetValue, MergeColumn,
        /// DrawBorder and Save all use them, so on an instance made with new they fail with a null
        /// reference.
        /// </summary>
        internal ISheet Sheet { get; set; }
        /// <summary>
        /// 根据传入的列名生成表格
        /// </summary>
        /// <param name="Columns">列名</param>
        public static NpoiExcelHelper Create(string[] Columns)
        {
            NpoiExcelHelper excel = new NpoiExcelHelper();
            // The path is built as in CreateFile, but nothing is written to disk until Save is
            // called.
            excel.Path = HttpHelper.MapPath(TemplateFilePath) + Guid.NewGuid().ToString() + ".xls";
            //新建工作簿

            try
            {
                excel.Workbook = new HSSFWorkbook();
                //新建表
                excel.Sheet = excel.Workbook.CreateSheet("sheet1");//创建了一个空sheet
                //第一行
                IRow row = excel.Sheet.CreateRow(0);//在sheet里创建了第一行
                for (int i = 0; i < Columns.Length; i++)
                {
                    ICell cell = row.CreateCell(i);//在第一行里添加了单元格
                    cell.SetCellValue(Columns[i]);
                }
                return excel;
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
            // The style belongs to this instance's Workbook and is meant for SetValue's header or
            // cell style arguments.
            return Workbook.CreateCellStyle();
        }

        /// <summary>
        /// 设置值
        /// </summary>
        /// <param name="dtSource"></param>
        /// <param name="headerStyle">表头样式</param>
        /// <param name="cellStyle">内容样式</param>
        public void SetValue(DataTable dtSource, ICellStyle headerStyle = null, ICellStyle cellStyle = null)
        {
            //按照指定值存放
            var styleCellList = _cellStyleList.Select(x => new { Style = x.Key(Workbook), CellList = x.Select(w => new { w.RowIndex, w.ColumnIndex }).ToList() }).ToList();
            if (dtSource.Columns.Count > 0)
            {
                // Row 0 is created again from the DataTable's column names, over the header row
                // that Create wrote.
                IRow row = Sheet.CreateRow(0);
                for (int i = 0; i < dtSource.Columns.Count; i++)
                {
                    ICell cell = row.CreateCell(i);
                    cell.SetCellValue(dtSource.Columns[i] != null ? dtSource.Columns[i].ToString() : "");
                    var cellStyle1 = styleCellList.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == i && w.RowIndex == 0));
                    if (cellStyle1 != null)
                    {
                        cell.CellStyle = cellStyle1.Style;
                    }
                    // An explicit headerStyle overrides a preset. With neither, the header cell
                    // keeps the default style.
                    if (headerStyle != null)
                    {
                        cell.CellStyle = headerStyle;
                    }
                }
            }

            if (dtSource.Rows.Count > 0)
            {
                for (int i = 0; i < dtSource.Rows.Count; i++)
                {
                    IRow row = Sheet.CreateRow(i + 1);
                    for (int j = 0; j < dtSource.Columns.Count; j++)
                    {
                        ICell cell = row.CreateCell(j);
                        if (dtSource.Rows[i][j] != null && dtSource.Rows[i][j] != "")
                        {
                            cell.SetCellValue(dtSource.Rows[i][j].ToString());
                        }
                        else
                        {
                            cell.SetCellValue(dtSource.Rows[i][j] as string);
                        }
                        // Data presets use the data index i while the cells sit on sheet row i+1.
                        // A passed cellStyle then overrides any preset for every data cell.
                        var cellStyle1 = styleCellList.FirstOrDefault(x => x.CellList.Any(w => w.ColumnIndex == j && w.RowIndex == i));
                        if (cellStyle1 != null)
                        {
                            cell.CellStyle = cellStyle1.Style;
                        }
                        if (cellStyle != null)
                        {
                            cell.CellStyle = cellStyle;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 合并列
        /// </summary>
        /// <param name="firstRow">起始层坐标</param>
        /// <param name="lastRow">结尾层坐标</param>
        /// <param name="firstColumn">起始列坐标</param>
        /// <param name="lastColumn">结尾列坐标</param>
        public void MergeColumn(
            int firstRow,
            int lastRow,
            int firstColumn,
            int lastColumn)
        {
            // Coordinates are zero-based and inclusive, so (0, 0, 0, 3) joins A1 through D1 into
            // one cell.
            this.Sheet.AddMergedRegion(new CellRangeAddress(firstRow, lastRow, firstColumn, lastColumn));
        }

        /// <summary>
        /// 绘制边框
        /// </summary>
        /// <param name="firstRow"></param>
        /// <param name="lastRow"></param>
        /// <param name="firstColumn"></param>
        /// <param name="lastColumn"></param>
        public void DrawBorder(
            int firstRow,
            int lastRow,
            int firstColumn,
            int lastColumn)
        {
            CellRangeAddress region = new CellRangeAddress(firstRow, lastRow, firstColumn, lastColumn);

            // Every row and cell in the rectangle must already exist, since GetRow and GetCell are
            // used without null checks. Borders are set on each cell's style object, so any other
            // cell sharing that object, such as all headers given one headerStyle, gets them too.
            for (int i = 0; i <= lastRow - firstRow; i++)
            {
                var row = Sheet.GetRow(i + firstRow);

                for (int j = 0; j <= lastColumn - firstColumn; j++)
                {
                    var excelCell = row.GetCell(j + firstColumn);
                    excelCell.CellStyle.BorderTop = BorderStyle.Medium;
                    excelCell.CellStyle.BorderBottom = BorderStyle.Medium;
                    excelCell.CellStyle.BorderLeft = BorderStyle.Medium;
                    excelCell.CellStyle.BorderRight = BorderStyle.Medium;
                }
            }

        }

        /// <summary>
        /// 保存Excel
        /// </summary>
        public void Save()
        {
            try
            {
                // Writes the whole workbook to Path, replacing any existing file there.
                FileStream file = new FileStream(this.Path, System.IO.FileMode.Create);
                Workbook.Write(file);
                file.Dispose();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void Dispose()
        {
            // Only references are dropped: no file or stream is closed. With Path cleared, a later
            // Save has no target.
            Path = null;
            Sheet = null;
            Workbook = null;
        }

        #endregion

        #region

        /// <summary>
        /// 读取Excel文件数据到集合
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cellHeard">以字符串键值对（键：模型属性名、值：Excel表头名称）形式传入，用于转换</param>
        /// <param name="filePath">Excel文件路径，以点把文件名与类型分隔</param>
        /// <param name="errorMsg">读取Excel文件时，转换或读取失败的返回信息</param>
        /// <param name="errList">读取失败的对象集合</param>
        /// <returns></returns>
        public static List<T> ExcelToEntityList<T>(Dictionary<string, string> cellHeard, string filePath, out StringBuilder errorMsg, out List<T> errList) where T : new()
        {
            List<T> list = new List<T>();
            errorMsg = new StringBuilder();
            errList = new List<T>();
            try
            {
                // The choice rests on the path's ending and is case-sensitive: "a.XLS" matches
                // neither branch. A path with neither ending returns an empty list with empty
                // error outputs.
                if (Regex.IsMatch(filePath, @".xls$"))
                {
                    list = Excel2003ToEntityList(cellHeard, filePath, out errorMsg, out errList);
                }
                else if (Regex.IsMatch(filePath, @".xlsx$"))
                {
                    list = Excel2007ToEntityList(cellHeard, filePath, out errorMsg, out errList);
                }
                return list;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Excel2003文件到集合
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cellHeard"></param>
        /// <param name="filePath"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        static List<T> Excel2003ToEntityList<T>(Dictionary<string, string> cellHeard, string filePath, out StringBuilder errorMsg, out List<T> errList) where T : new()
        {
            try
            {
                // Only the first sheet is read. The using block closes the file once conversion is
                // done.
                using (var fileStream = File.OpenRead(filePath))
                {
                    HSSFWorkbook workBook = new HSSFWorkbook(fileStream);
                    HSSFSheet sheet = (HSSFSheet)workBook.GetSheetAt(0);
                    return ExcelToEntityList(cellHeard, sheet, out errorMsg, out errList);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Excel2007文件到集合
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cellHeard"></param>
        /// <param name="filePath"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        static List<T> Excel2007ToEntityList<T>(Dictionary<string, string> cellHeard, string filePath, out StringBuilder errorMsg, out List<T> errList) where T : new()
        {
            try
            {
                using (var fileStream = File.OpenRead(filePath))
                {
                    XSSFWorkbook workBook = new XSSFWorkbook(fileStream);
                    XSSFSheet sheet = (XSSFSheet)workBook.GetSheetAt(0);
                    return ExcelToEntityList(cellHeard, sheet, out errorMsg, out errList);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 获取Excel指定工作簿（单表）中的数据
        /// </summary>
        /// <typeparam name="T">实体类</typeparam>
        /// <param name="cellHeard">Excel文件表头对应实体属性的字典集合</param>
        /// <param name="sheet">Excel工作簿（单表）</param>
        /// <returns></returns>
        static List<T> ExcelToEntityList<T>(Dictionary<string, string> cellHeard, ISheet sheet, out StringBuilder errorMsg, out List<T> errList) where T : new()
        {
            errorMsg = new StringBuilder();
            errList = new List<T>();
            List<T> list = new List<T>();
            // Keys and Values come from the same dictionary and share its order, so index j pairs
            // a property name with its header text.
            List<string> headKeyList = cellHeard.Keys.ToList();
            List<string> headValueList = cellHeard.Values.ToList();
            var head = sheet.GetRow(0);
            // Every header text must appear exactly among the string cells of row 0, and a missing
            // one aborts the import. Extra sheet columns are allowed.
            for (int i = 0; i < headValueList.Count; i++)
            {
                var found = head.Cells.Select(x => x.StringCellValue).Contains(headValueList[i]);
                if (!found)
                    throw new Exception("Excel导入列信息不完整。");
            }

            //跳过表头从第1行开始导入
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
                // A row whose first physical cell renders as blank text is skipped, even if later
                // cells in it hold data.
                if (sheet.GetRow(i) != null && string.IsNullOrWhiteSpace(sheet.GetRow(i).Cells.FirstOrDefault().ToString()))
                {
                    continue;
                }
                T entity = new T();
                var message = "";
                for (int j = 0; j < headKeyList.Count; j++)
                {
                    // Values are taken by position: the j-th dictionary entry reads column j. The
                    // sheet's column order must therefore follow the dictionary's, since the
                    // header check above only confirms presence.
                    if (headKeyList[j].IndexOf(".") >= 0)
                    {
                        var splitSV = headKeyList[j].Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                        var pstr = splitSV[0];
                        var vStr = splitSV[1];
                        // A dotted key such as "Address.City" sets City on the entity's existing
                        // Address object, one level deep. If that object is null, SetValue throws
                        // and the column is recorded as a conversion error.
                        var pObject = entity.GetType().GetProperty(pstr);
                        if (pObject != null)
                        {
                            var pValue = entity.GetType().GetProperty(pstr).GetValue(entity, null);
                            var property = pObject.PropertyType.GetProperty(vStr);
                            if (property != null)
                            {
                                try
                                {
                                    property.SetValue(pValue, GetExcelCellToProperty(property.PropertyType, sheet.GetRow(i).GetCell(j)), null);
                                }
                                catch
                                {
                                    // The row number shown is i, the zero-based sheet index, so
                                    // the first data row, Excel's row 2, appears as 1.
                                    if (message.Length == 0)
                                        message = "第" + i + "行数据转换异常：";
                                    message += cellHeard[headKeyList[j]] + "列；";
                                    // The entity is added once per failing column, so a row with
                                    // two bad columns appears twice in errList.
                                    errList.Add(entity);
                                }
                            }
                        }
                    }
                    else
                    {
                        var property = entity.GetType().GetProperty(headKeyList[j]);
                        if (property != null)
                        {
                            try
                            {
                                property.SetValue(entity, GetExcelCellToProperty(property.PropertyType, sheet.GetRow(i).GetCell(j)), null);
                            }
                            catch
                            {
                                if (message.Length == 0)
                                    message = "第" + i + "行数据转换异常：";
                                message += cellHeard[headKeyList[j]] + "列；";
                                errList.Add(entity);
                            }
                        }
                    }
                }
                if (message.Length > 0)
                {
                    errorMsg.AppendLine(message);
                }
                // Entities are added to the result whether or not a column failed, so list and
                // errList can hold the same object.
                list.Add(entity);
            }
            return list;
        }

        /// <summary>
        /// Excel单元格转属性
        /// 针对任意类型歹平到泛型属性时（必须实例化后才可以设置值而另一种如Nullable的处理方式需要有数值类型）
        /// </summary>
        /// <param name="targetType"></param>
        /// <param name="sourceCell"></param>
        /// <returns></returns>
        static object GetExcelCellToProperty(Type targetType, ICell sourceCell)
        {
            // Value types start at their default, such as 0 for int, which is also what an empty
            // cell returns.
            object resultValue = (targetType.IsValueType) ? Activator.CreateInstance(targetType) : null;
            if (sourceCell == null || string.IsNullOrEmpty(sourceCell.ToString()))
            {
                return resultValue;
            }
            object value = null;
            switch (sourceCell.CellType)
            {
                case CellType.Unknown: break;
                case CellType.Numeric: value = sourceCell.NumericCellValue; break;
                case CellType.String: value = sourceCell.StringCellValue; break;
                // A formula cell yields its formula text, not the computed result, for targets
                // that read value.
                case CellType.Formula: value = sourceCell.CellFormula; break;
                case CellType.Blank: break;
                case CellType.Boolean: value = sourceCell.BooleanCellValue; break;
                case CellType.Error: value = sourceCell.ErrorCellValue; break;
                default: break;
            }
            var nameType = targetType.Name;
            // The switch keys on Type.Name lowercased, so int arrives as "int32", float as
            // "single", and int? as "nullable`1".
            switch (nameType.ToLower())
            {
                case "string":
                    resultValue = value.ToString();
                    break;
                case "int":
                case "int16":
                case "int32":

                    // The cell must be numeric. 12 becomes "12" and then 12, while 12.5 becomes
                    // "12.5", which ChangeType cannot parse as an integer. That throws, and the
                    // caller records it as a conversion error.
                    resultValue = Convert.ChangeType(sourceCell.NumericCellValue.ToString(), targetType);
                    break;
                case "nullable`1":
                case "float":
                    // A nullable target is read as its underlying type.
                    resultValue = GetExcelCellToProperty(Nullable.GetUnderlyingType(targetType), sourceCell);
                    break;
                case "single":
                    resultValue = Convert.ChangeType(sourceCell.NumericCellValue.ToString(), targetType);
                    break;
                case "decimal":
                case "double":
                    // The double is converted directly, so 2.5 becomes 2.5m for a decimal target.
                    resultValue = Convert.ChangeType(sourceCell.NumericCellValue, targetType);
                    break;
                case "boolean":
                    resultValue = sourceCell.BooleanCellValue;
                    break;
                case "datetime":
                    // DateCellValue reads the cell's numeric date serial as a DateTime.
                    resultValue = sourceCell.DateCellValue;
                    break;
                case "guid":
                    // Guid.Parse needs the cell's text in a GUID format. Other text throws and is
                    // recorded by the caller.
                    resultValue = Guid.Parse(value.ToString());
                    break;
                // Unlisted types such as long stay at their default value without any error.
                default:
                    break;
            }
            return resultValue;
        }
        #endregion
        #region EntityListToExcel
        /// <summary>
        /// 由几个标题，生成EXCEL
        /// </summary>
        /// <param name="cellHeard">标题数组</param>
        /// <param name="sheetName">名称（可以重复）</param>
        /// <param name="filestr">系统主机路径</param>
        /// <returns></returns>
        public static string EntityListToExcel2003(Dictionary<string, string> cellHeard, IList enList, string sheetName, string filestr, List<NpoiExcelCellStyle> cellStyleList = null)
        {
            try
            {
                if (cellStyleList == null)
                {
                    cellStyleList = new List<NpoiExcelCellStyle>();
                }
                //构建文件名称
                string filename = Guid.NewGuid().ToString() + ".xls";
                //构建客户端文件路径
                string filePath = string.Format("{0}{1}/{2}", TemplateFilePath, DateTime.Now.ToString("yyyy-MM-dd"), filename);
                //构建本地文件路径
                string fileloca = HttpHelper.MapPath(filePath);
                // The file lands in a subfolder of TemplateFilePath named after today's date as
                // yyyy-MM-dd. That folder is created when missing.
                fileloca = HttpHelper.MapPath(string.Format("{0}//{1}//{2}", TemplateFilePath, DateTime.Now.ToString("yyyy-MM-dd"), filename));
                var directoryPath = System.IO.Path.GetDirectoryName(fileloca);
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }
                //创建Workbook
                IWorkbook workbook = new HSSFWorkbook();
                //创建sheet
                ISheet sheet1 = workbook.CreateSheet(sheetName);
                //创建表头
                IRow listrow1 = sheet1.CreateRow(0);
                //获取表头字段名称
                List<string> headerList = cellHeard.Keys.ToList();
                //单元格样式
                ICellStyle cellStyle = workbook.CreateCellStyle();
                // Red-font style applied to the ErrorMessage column when no preset covers a cell
                // there.
                ICellStyle errorStyle = setCellStyle(workbook);
                //表头字体
                var font = workbook.CreateFont();
                font.Color = HSSFColor.Red.Index;
                font.IsBold = true;
                cellStyle.SetFont(font);
                //循环设置并校验
                for (int i = 0; i < headerList.Count; i++)
                {
                    ICell cell = listrow1.CreateCell(i);
                    // Header cells show the dictionary values, while the keys are the property
                    // names read from each item.
                    cell.SetCellValue(cellHeard[headerList[i]]);
                    listrow1.RowStyle = cellStyle;
                    // Header presets use RowIndex 0. StyleFunc is called for each matched cell,
                    // here and below.
                    var customizeStyle = cellStyleList.FirstOrDefault(x => x.ColumnIndex == i && x.RowIndex == 0);
                    if (customizeStyle != null)
                    {
                        cell.CellStyle = customizeStyle.StyleFunc(workbook);
                    }
                }
                //循环放在
                int rowIndex = 1;
                // rowIndex is both the sheet row and the preset RowIndex, so RowIndex 1 means the
                // first item here, unlike the instance exports.
                foreach (object enItem in enList)
                {
                    IRow listrow = sheet1.CreateRow(rowIndex);
                    for (int i = 0; i < headerList.Count; i++)
                    {
                        string value = "";
                        object valueOj = null;
                        System.Reflection.PropertyInfo property = null;
                        // Dotted keys read one level deep, as on import. A null parent value
                        // leaves the cell empty.
                        if (headerList[i].IndexOf(".") >= 0)
                        {
                            var splitSV = headerList[i].Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                            var pstr = splitSV[0];
                            var vStr = splitSV[1];
                            var pObject = enItem.GetType().GetProperty(pstr);
                            if (pObject != null)
                            {
                                var pValue = enItem.GetType().GetProperty(pstr).GetValue(enItem, null);
                                property = pObject.PropertyType.GetProperty(vStr);
                                if (property != null && pValue != null)
                                {
                                    valueOj = property.GetValue(pValue, null);
                                }
                            }
                        }
                        else
                        {
                            property = enItem.GetType().GetProperty(headerList[i]);
                            if (property != null)
                            {
                                valueOj = property.GetValue(enItem, null);
                            }
                        }
                        if (valueOj != null)
                        {
                            value = valueOj.ToString();
                            // Text equal to either of these two year-1 date strings is written as
                            // empty.
                            if (value.Trim() == "0001/1/1 0:00:00" || value.Trim() == "0001/1/1 23:59:59")
                            {
                                value = "";
                            }
                        }

                        ICell cell = listrow.CreateCell(i);
                        cell.SetCellValue(value);
                        var customizeStyle = cellStyleList.FirstOrDefault(x => x.ColumnIndex == i && x.RowIndex == rowIndex);
                        if (customizeStyle != null)
                        {
                            cell.CellStyle = customizeStyle.StyleFunc(workbook);
                        }
                        else if (headerList[i].Equals("ErrorMessage"))
                        {
                            cell.CellStyle = errorStyle;
                        }
                    }
                    rowIndex++;
                }
                FileStream fileStream = new FileStream(fileloca, FileMode.Create);
                workbook.Write(fileStream);
                fileStream.Close();
                // The returned value is the unmapped path built from TemplateFilePath, not the
                // physical location just written.
                return filePath;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Each call creates a new style and a new font in the workbook.
        /// </summary>
        static HSSFCellStyle setCellStyle(IWorkbook workbook)
        {
            HSSFCellStyle cellStyle = (HSSFCellStyle)workbook.CreateCellStyle();
            HSSFFont font = (HSSFFont)workbook.CreateFont();
            font.Color = HSSFColor.Red.Index;
            cellStyle.SetFont(font);
            return cellStyle;
        }
        #endregion
        /// <summary>
        /// 检查文件是否可用
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool GetIsCompatible(string filePath)
        {
            //扩展名数组
            string[] extensionArr = { ".xls", ".xlsx" };
            //获取文件扩展名
            string ext = System.IO.Path.GetExtension(filePath);
            // Compares only the final extension, ignoring case: "a.XLSX" gives true, while "a.csv"
            // or a path without an extension gives false.
            return extensionArr.Count(e => e.Equals(ext, StringComparison.OrdinalIgnoreCase)) > 0;
        }

    }
}

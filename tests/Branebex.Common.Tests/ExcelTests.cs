/*
 * Writes small .xls and .xlsx workbooks with NPOI and reads them back through the two
 * NpoiExcelHelper classes, the Utility one and the Office one, and through the column-name and
 * file extensions. Imports are checked for gap rows, numeric headers, typed property conversion
 * and error reporting; exports for header text, preset cell styles and byte-for-byte copies. Each
 * test instance works in its own folder, created in the constructor and deleted with its files in
 * Dispose, so tests don't see each other's files.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Branebex.Common.Office;
using NpoiExcelHelper = Branebex.Common.Utility.NpoiExcelHelper;
using NpoiExcelCellStyle = Branebex.Common.Utility.NpoiExcelCellStyle;
using Branebex.Common.Utility;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Branebex.Common.Tests
{
    public class ExcelTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets a fresh, uniquely named folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "excel-" + Guid.NewGuid().ToString("N"));

        public ExcelTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        public class Product
        {
            public string Name { get; set; }
            public int Count { get; set; }
            public decimal? Price { get; set; }
            public DateTime Made { get; set; }
            public Guid Id { get; set; }
        }

        public class Stock
        {
            public short Lot { get; set; }
            public int? Qty { get; set; }
            public DateTime? Due { get; set; }
            public decimal Cost { get; set; }
            public double Weight { get; set; }
            public bool Fresh { get; set; }
            public Guid Id { get; set; }
        }

        [Fact]
        public void BothHelpersConvertCellsToEveryPropertyType()
        {
            // The header uses Chinese names while heads maps property names to them, so conversion
            // has to go through the mapping, not the property names.
            var workbook = new HSSFWorkbook();
            var names = new[] { "批", "数", "期", "价", "重", "鲜", "号" };
            var header = workbook.CreateSheet("s").CreateRow(0);
            for (int i = 0; i < names.Length; i++) header.CreateCell(i).SetCellValue(names[i]);
            var row = workbook.GetSheetAt(0).CreateRow(1);
            // One cell per Stock property: numbers for short, int?, decimal and double, a date, a
            // boolean, and text for the Guid.
            row.CreateCell(0).SetCellValue(7);
            row.CreateCell(1).SetCellValue(4);
            row.CreateCell(2).SetCellValue(new DateTime(2024, 6, 1));
            row.CreateCell(3).SetCellValue(1.25);
            row.CreateCell(4).SetCellValue(0.5);
            row.CreateCell(5).SetCellValue(true);
            var id = Guid.NewGuid();
            row.CreateCell(6).SetCellValue(id.ToString());
            var file = Path.Combine(folder, "stock.xls");
            using (var stream = File.Create(file)) workbook.Write(stream);
            // Pairs each property name with the header at the same index, e.g. "Lot" with "批".
            var heads = new[] { "Lot", "Qty", "Due", "Cost", "Weight", "Fresh", "Id" }.Select((p, i) => new { p, i }).ToDictionary(x => x.p, x => names[x.i]);

            var utility = NpoiExcelHelper.ExcelToEntityList<Stock>(heads, file, out StringBuilder errors, out List<Stock> errList);
            Assert.Equal("", errors.ToString());
            var office = Office.NpoiExcelHelper.ExcelToEntityList<Stock>(heads, file, out StringBuilder officeErrors, out errList);
            Assert.Equal("", officeErrors.ToString());
            // Both helpers must yield one entity with every value converted to its property type,
            // e.g. 7 to short and 1.25 to decimal.
            foreach (var stock in new[] { utility.Single(), office.Single() })
            {
                Assert.Equal(new object[] { (short)7, 4, new DateTime(2024, 6, 1), 1.25m, 0.5, true, id }, new object[] { stock.Lot, stock.Qty, stock.Due, stock.Cost, stock.Weight, stock.Fresh, stock.Id });
            }
        }

        [Fact]
        public void ImportsReadPastGapRowsAndNonTextHeaders()
        {
            var workbook = new HSSFWorkbook();
            var sheet = workbook.CreateSheet("s");
            sheet.CreateRow(0).CreateCell(0).SetCellValue("Name");
            // The second header is the number 2024, and rows 1 and 3 are filled while row 2 is
            // never created.
            sheet.GetRow(0).CreateCell(1).SetCellValue(2024);
            sheet.CreateRow(1).CreateCell(0).SetCellValue("a");
            sheet.CreateRow(3).CreateCell(0).SetCellValue("c");
            workbook.CreateSheet("empty");
            var file = Path.Combine(folder, "gap.xls");
            using (var stream = File.Create(file)) workbook.Write(stream);

            // dynamic lets one loop call the same method names on both helper classes.
            foreach (var helper in new dynamic[] { new NpoiExcelHelper(), new Office.NpoiExcelHelper() })
            {
                // Import keeps the header and the missing row, so "c" from sheet row 3 is at table
                // row 3.
                Assert.Equal("c", ((DataTable)helper.Import(file)).Rows[3][0]);
                DataTable named = helper.ImpotColumns(file);
                // ImpotColumns uses the first row as column names, turning the numeric header into
                // "2024", and the data then starts at table row 0, which puts "c" at row 2.
                Assert.Equal("2024", named.Columns[1].ColumnName);
                Assert.Equal("c", named.Rows[2]["Name"]);
                DataSet all = helper.ImpotAllExcel(file);
                Assert.Equal("c", all.Tables[0].Rows[2]["Name"]);
                // The sheet with no rows still gives a table, just an empty one.
                Assert.Empty(all.Tables[1].Rows);
            }
        }

        private static DataTable Table(string name = "T")
        {
            var table = new DataTable(name);
            table.Columns.Add("Name");
            table.Columns.Add("Count");
            table.Rows.Add("apple", "3");
            table.Rows.Add("pear", "5");
            return table;
        }

        [Fact]
        public void ExportMemoryStreamWritesHeaderRowsAndPresetStyles()
        {
            var helper = new NpoiExcelHelper();
            // The preset style targets the header cell in column 1 and replaces the default there,
            // while column 0 keeps the default with a thick bottom border.
            helper.PresetCellStyle(new List<NpoiExcelCellStyle>
            {
                new NpoiExcelCellStyle { ColumnIndex = 1, RowIndex = 0, StyleFunc = wb => { var s = (HSSFCellStyle)wb.CreateCellStyle(); s.Rotation = 45; return s; } }
            });
            var bytes = helper.ExportMemoryStream(Table(), "f", new[] { "名称", "数量" });
            // Reading the bytes with HSSFWorkbook shows the export is in .xls form; the header is
            // row 0, so the second data row, "pear", is row 2.
            var sheet = new HSSFWorkbook(new MemoryStream(bytes)).GetSheetAt(0);
            Assert.Equal("名称", sheet.GetRow(0).GetCell(0).StringCellValue);
            Assert.Equal(45, sheet.GetRow(0).GetCell(1).CellStyle.Rotation);
            Assert.Equal(BorderStyle.Thick, sheet.GetRow(0).GetCell(0).CellStyle.BorderBottom);
            Assert.Equal("pear", sheet.GetRow(2).GetCell(0).StringCellValue);
        }

        [Fact]
        public void SavedFilesImportBack()
        {
            var helper = new NpoiExcelHelper();
            var file = Path.Combine(folder, "t.xls");
            helper.SaveInServer(Table(), file);

            // Import counts the header row written by SaveInServer, giving three rows for two data
            // rows.
            var raw = helper.Import(file);
            Assert.Equal(3, raw.Rows.Count);
            Assert.Equal("Name", raw.Rows[0][0]);
            var withHeader = helper.ImpotColumns(file);
            Assert.Equal("Count", withHeader.Columns[1].ColumnName);
            Assert.Equal("5", withHeader.Rows[1]["Count"]);

            var set = new DataSet();
            set.Tables.Add(Table("First"));
            set.Tables.Add(Table("Second"));
            var many = Path.Combine(folder, "m.xls");
            // A DataSet is saved one sheet per table, named after the table and in order.
            helper.SaveInServer(set, many);
            var all = helper.ImpotAllExcel(many);
            Assert.Equal(new[] { "First", "Second" }, all.Tables.Cast<DataTable>().Select(t => t.TableName).ToArray());
            Assert.Equal("apple", all.Tables[1].Rows[0]["Name"]);

            var copy = Path.Combine(folder, "copy.xls");
            helper.SaveAs(File.OpenRead(many), copy);
            // SaveAs copies the stream without change.
            Assert.Equal(File.ReadAllBytes(many), File.ReadAllBytes(copy));
        }

        [Fact]
        public void ToDataTableUsesKnownTypesAndDefaults()
        {
            // Id, a Guid, gets no column and the null item no row; a null string becomes "" and a
            // null decimal? becomes 0m.
            var table = NpoiExcelHelper.ToDataTable(new List<Product> { new Product { Count = 2 }, null });
            Assert.Equal(new[] { "Name", "Count", "Price", "Made" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());
            Assert.Single(table.Rows);
            Assert.Equal("", table.Rows[0]["Name"]);
            Assert.Equal(0m, table.Rows[0]["Price"]);
            // GetDefault takes a full type name as text; Guid gives null while Boolean gives
            // false.
            Assert.Null(NpoiExcelHelper.GetDefault("System.Guid"));
            Assert.Equal(false, NpoiExcelHelper.GetDefault("System.Boolean"));
        }

        [Fact]
        public void ExcelToEntityListReadsTypedCellsAndListsErrors()
        {
            var workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet("s");
            var header = sheet.CreateRow(0);
            header.CreateCell(0).SetCellValue("名称");
            header.CreateCell(1).SetCellValue("数量");
            header.CreateCell(2).SetCellValue("价格");
            header.CreateCell(3).SetCellValue("日期");
            var row = sheet.CreateRow(1);
            row.CreateCell(0).SetCellValue("apple");
            row.CreateCell(1).SetCellValue(3);
            row.CreateCell(2).SetCellValue(2.5);
            row.CreateCell(3).SetCellValue(new DateTime(2024, 5, 1));
            row = sheet.CreateRow(2);
            row.CreateCell(0).SetCellValue("pear");
            // A word in a numeric column makes the conversion of row 2 fail.
            row.CreateCell(1).SetCellValue("many");
            var file = Path.Combine(folder, "p.xlsx");
            using (var stream = File.Create(file)) workbook.Write(stream);

            var heads = new Dictionary<string, string> { { "Name", "名称" }, { "Count", "数量" }, { "Price", "价格" }, { "Made", "日期" } };
            var list = NpoiExcelHelper.ExcelToEntityList<Product>(heads, file, out StringBuilder errors, out List<Product> errList);
            Assert.Equal(2, list.Count);
            Assert.Equal(3, list[0].Count);
            Assert.Equal(2.5m, list[0].Price);
            Assert.Equal(new DateTime(2024, 5, 1), list[0].Made);
            // The failed row still counts in the result, its number and the failing header go into
            // errors, and errList holds that same instance.
            Assert.Equal("第2行数据转换异常：数量列；", errors.ToString().Trim());
            Assert.Same(list[1], errList.Single());

            // The sheet has no 编号 column, so a mapped header missing from the file throws exactly
            // Exception with this message.
            heads.Add("Id", "编号");
            Assert.Equal("Excel导入列信息不完整。", Assert.Throws<Exception>(() => NpoiExcelHelper.ExcelToEntityList<Product>(heads, file, out errors, out errList)).Message);
            // A .csv name yields an empty list without an exception, even though no such file
            // exists.
            Assert.Empty(NpoiExcelHelper.ExcelToEntityList<Product>(heads, "x.csv", out errors, out errList));
        }

        [Fact]
        public void SettingsAndFileChecks()
        {
            // ExcelRows comes from the configuration loaded for the test run; an absent key throws
            // instead of yielding a default.
            Assert.Equal(12, NpoiExcelHelper.GetAppSettingValue<int>("ExcelRows"));
            Assert.Throws<InvalidOperationException>(() => NpoiExcelHelper.GetAppSettingValue<int>("NoSuchKey"));
            // The extension check ignores case, and .csv isn't accepted.
            Assert.True(NpoiExcelHelper.GetIsCompatible("a.XLSX"));
            Assert.False(NpoiExcelHelper.GetIsCompatible("a.csv"));
        }

        [Fact]
        public void AsposeExtensionsNameCellsAndWriteFiles()
        {
            // Column names count in bijective base 26: 26 is AA, and 701 = 26 × 26 + 25 is ZZ, the
            // last two-letter name.
            Assert.Equal("A", 0.ToExcelColumnName());
            Assert.Equal("Z", 25.ToExcelColumnName());
            Assert.Equal("AA", 26.ToExcelColumnName());
            Assert.Equal("ZZ", 701.ToExcelColumnName());
            Assert.Throws<Exception>(() => (-1).ToExcelColumnName());
            // Cell names join the column letter with a 1-based row, so column 2, row 0 is C1; a
            // negative row throws.
            Assert.Equal("C1", new AsposeExcelCellPosition { ColumnIndex = 2, RowIndex = 0 }.ToCellName());
            Assert.Throws<Exception>(() => new AsposeExcelCellPosition { RowIndex = -1 }.ToCellName());

            var stream = new MemoryStream(new byte[] { 1, 2, 3 });
            // ToExcelFile writes the stream's bytes to a new .xlsx file in the folder and returns
            // just the file name.
            var name = stream.ToExcelFile(folder);
            Assert.EndsWith(".xlsx", name);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(folder, name)));
        }
    }
}

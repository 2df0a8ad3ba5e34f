/*
 * Extension helpers for Excel output: one turns a zero-based column number into its letter name,
 * another builds an A1-style cell name from a position by reusing it, and a third saves a memory
 * stream's bytes as a new .xlsx file under a random name.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Branebex.Common.Office
{
    /// <summary>
    /// Office 扩张方法集
    /// </summary>
    public static class AsposeExcelHelperExtensions
    {
        /// <summary>
        /// 将数字转为Excel列名
        /// </summary>
        /// <param name="index">序号，从0开始</param>
        /// <returns></returns>
        public static string ToExcelColumnName(this int index)
        {
            // Negative numbers have no column name, so they are rejected before the loop.
            if (index < 0)
            {
                throw new Exception("列号必须是从0开始的整数");
            }
            List<string> list = new List<string>();
            do
            {
                // Letter names have no zero digit, so after the first letter the remaining value
                // is shifted down by one; e.g. 26 gives 'A' and leaves 1, which drops to 0 and
                // gives 'A' again, so the result is "AA".
                if (list.Count > 0) index--;
                list.Insert(0, ((char)(index % 26 + 65)).ToString());
                // For non-negative values this is plain integer division by 26.
                index = (index - index % 26) / 26;
            } while (index > 0);
            return string.Join(string.Empty, list.ToArray());
        }

        public static string ToCellName(this AsposeExcelCellPosition position)
        {
            int col = position.ColumnIndex;
            if (position.RowIndex < 0)
            {
                throw new Exception("行号必须是从0开始的整数");
            }
            // A negative column is rejected inside ToExcelColumnName; e.g. column 2 and row 0 give
            // "C1".
            return ToExcelColumnName(col) + (position.RowIndex + 1);
        }

        /// <summary>
        /// 根据Excel内存流获取文件
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="physicalPath"></param>
        /// <returns></returns>
        public static string ToExcelFile(this MemoryStream stream, string physicalPath)
        {
            string filename = System.Guid.NewGuid().ToString() + ".xlsx";
            using (FileStream fs = new FileStream(Path.Combine(physicalPath, filename), FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                // WriteTo copies the stream's whole contents, whatever its current position.
                stream.WriteTo(fs);
                fs.Flush();
                fs.Close();
            }
            // Only the generated name is returned, not the combined path.
            return filename;
        }
    }
}

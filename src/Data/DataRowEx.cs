/*
 * Extension methods that read one DataRow cell, by column name or by column index, as a trimmed
 * string, and return an empty string when the row itself is null.
 */
using System;
using System.Data;

namespace Branebex.Common.Data
{
    public static class DataRowEx
    {
        /// <summary>
        /// 通过列名获取值
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="colName">列名</param>
        /// <returns></returns>
        public static string GetValue(this DataRow dr, string colName)
        {
            if (dr != null && dr[colName] != null)
            {
                // A database null is stored as DBNull, whose ToString is empty, so it also yields
                // an empty string; whitespace is trimmed, so " 42 " becomes "42".
                return dr[colName].ToString().Trim();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 通过列索引获取值
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="index">列索引</param>
        /// <returns></returns>
        public static string GetValue(this DataRow dr, int index)
        {
            // An index outside the row's columns makes the indexer throw rather than return empty.
            if (dr != null && dr[index] != null)
            {
                return dr[index].ToString().Trim();
            }
            else
            {
                return string.Empty;
            }
        }
    }
}

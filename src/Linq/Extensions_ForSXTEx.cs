/*
 * Builds a two-table DataSet for zero-based paging: the requested page as a DataTable, and a
 * one-row table holding the total count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace Branebex.Common.Linq
{
    public static class Extensions_ForSXTEx
    {
        public static DataSet ToSXTEx_PagingDataSet<T>(this IEnumerable<T> source,int PageIndex,int PageSize) where T:class
        {
            // PageIndex is zero-based and shifted by one for Paging, so PageIndex 0 with PageSize
            // 20 gives items 1 to 20.
            DataSet result = new DataSet("root");
            //构造第一张表记录集
            var pagingData = source.Paging(PageIndex + 1,PageSize).ToTable();
            //设置表名
            DataTable dt = new DataTable("Tatol");
            dt.Columns.Add("count",typeof(int));
            var dr = dt.NewRow();
            dr[0] = source.Count();
            dt.Rows.Add(dr);
            result.Tables.Add(pagingData.Copy());
            result.Tables.Add(dt);
            return result;
        }
    }
}

/*
 * Pages an in-memory list into a GridResultSet that holds one page of rows plus the full item
 * count.
 */
using Branebex.Common.Linq.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branebex.Common.Linq
{
    public static class ListExtension
    {
        /// <summary>
        /// 转化为GridResultSet
        /// </summary>
        /// <typeparam name="TEntity">泛型实体</typeparam>
        /// <param name="dataSource">数据源</param>
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageSize">页记录数</param>
        /// <returns>EasyUI GridResultSet</returns>
        public static IGridResultSet<TEntity> ToGridResultSet<TEntity>(this IList<TEntity> dataSource, int pageIndex, int pageSize)
        {
            // pageIndex is zero-based, so pageSize 10 with pageIndex 2 takes items 20 to 29, and a
            // page past the end gives empty rows; total is the whole list's count, not the page's.
            GridResultSet<TEntity> gridResultSet = new GridResultSet<TEntity>()
            {
                rows = dataSource.Skip(pageIndex * pageSize).Take(pageSize).ToList(),
                total = dataSource.Count,
            };
            return gridResultSet;
        }
    }
}

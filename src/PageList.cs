/*
 * Wraps a query with its total count and, when both paging values are given, the rows of one page.
 */
using System.Linq;

namespace Branebex.Common
{
    /// <summary>
    /// 分页显示数据返回值
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class PageList<T>
    {
        public PageList(IQueryable<T> query, int? pageIndex, int? pageSize)
        {
            if (pageSize.HasValue && pageIndex.HasValue)
            {
                Total = query.Count();
                // pageIndex starts at 1: page 3 of size 10 skips 20 rows and takes 10. Total still
                // counts the whole query, and Items remains a deferred query.
                Items = query.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
            }
            else
            {
                Total = query.Count();
                Items = query;
            }
        }
        public int Total { get; private set; }
        public IQueryable<T> Items { get; private set; }
    }
}

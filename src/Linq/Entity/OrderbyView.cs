/*
 * Pairs a key-selector expression with a flag marking whether the ordering it describes runs
 * descending.
 */
using System;
using System.Linq.Expressions;

namespace Branebex.Common.Linq.Entity
{
    /// <summary>
    /// 返回排序对象。
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="TKey"></typeparam>
    public class OrderbyView<T, TKey>
    {
        public Expression<Func<T, TKey>> OrderExp { get; set; }

        public bool IsDescending { get; set; }

    }
}

/*
 * Provides LINQ-style helpers over sequences: ForEach overloads that run a delegate per element,
 * string joining, and MergeInt. MergeInt sorts integers and compresses consecutive runs into
 * ranges such as 1-4. The nullable MergeInt drops null entries and hands the rest to the int
 * version.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branebex.Common.Utility
{
    public static class EnumerableEx
    {

        /// <summary>
        /// 為每一個都執行某個動作
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sources"></param>
        /// <param name="action"></param>
        public static void ForEach<T>(this IEnumerable<T> sources, Action<T> action)
        {
            foreach (var t in sources)
            {
                action(t);
            }
        }

        /// <summary>
        /// 為每一個都執行某個動作 帶索引
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sources"></param>
        /// <param name="action"></param>
        public static void ForEach<T>(this IEnumerable<T> sources, Action<T, int> action)
        {
            // The index counts from zero in enumeration order.
            int index = 0;
            foreach (var t in sources)
            {
                action(t, index++);
            }
        }

        /// ForEach 返回一個值
        public static void ForEach<T, K>(this IEnumerable<T> sources, Func<T, K> action)
        {
            foreach (var t in sources)
            {
                // The delegate's return value is discarded; only its side effects matter.
                action(t);
            }
        }

        /// <summary>
        /// 按分隔符拼接成字符串
        /// </summary>
        public static string ToStringEx<T>(this IEnumerable<T> enumerable, string separator)
        {
            // string.Join writes null elements as empty strings, so a null leaves two separators
            // side by side.
            return string.Join(separator, enumerable);
        }


        /// <summary>
        /// 按分隔符拼接成字符串
        /// </summary>
        public static string ToStringEx<T>(this IEnumerable<string> enumerable, string separator)
        {
            return string.Join(separator, enumerable);
        }


        /// <summary>
        /// 合并相邻的數字 區間縮寫
        /// 比如 1,2,3,4 變成 1-4
        /// </summary>
        /// <param name="enumerable"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
        public static List<string> MergeInt(this IEnumerable<int?> enumerable, string separator = "-")
        {
            return MergeInt(enumerable.Where(x => x.HasValue).Select(x => x.Value).ToList(), separator);
        }

        /// <summary>
        /// 合并相邻的數字 區間缩写
        /// 比如 1,2,3,4 变成 1-4
        /// </summary>
        /// <param name="enumerable"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
        public static List<string> MergeInt(this IEnumerable<int> enumerable, string separator = "-")
        {
            var mylist = new List<string>();
            var nums = enumerable.OrderBy(x => x);
            var len = nums.Count();
            if (len == 0) return new List<string>();
            var head = nums.First();
            var tail = nums.First();
            // Example: 5,1,2,3,7,7,8 sorts to 1,2,3,5,7,7,8. At 5 the gap from tail 3 emits 1-3.
            // At 7 the lone 5 is emitted. The duplicate 7 is not a gap and stays in the run, and
            // the final block adds 7-8.
            for (int i = 1; i < len; i++)
            {
                int num = nums.ElementAt(i);
                // Only a step larger than one starts a new range; an equal or adjacent value just
                // moves tail forward.
                if (num > tail + 1)
                {
                    if (head == tail)
                    {
                        mylist.Add(head.ToString());
                    }
                    else
                    {
                        mylist.Add(head.ToString() + separator + tail.ToString());
                    }
                    head = num;
                  
                }
                tail = num;
            }
            // The last run is never closed inside the loop, so it is emitted here; a lone value is
            // written without the separator.
            if (head == tail)
            {
                mylist.Add(head.ToString());
            }
            else
            {
                mylist.Add(head.ToString() + separator + tail.ToString());
            }
            return mylist;
        }
    }
}

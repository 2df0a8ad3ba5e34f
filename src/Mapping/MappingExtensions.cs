/*
 * Extension helpers that copy object members with AutoMapper's static Mapper and fill a list type
 * from a sequence.
 */
using System.Collections.Generic;
using AutoMapper;

namespace Branebex.Common.Mapping
{
    public static class MappingExtensions
    {
        /// <summary>
        /// 静态自动映射
        /// </summary>
        public static T CloneTo<T>(this T obj, T newObj)
        {
            // The self-map is registered on every call before DynamicMap copies obj's members onto
            // newObj, which is then returned.
            Mapper.CreateMap<T, T>();
            Mapper.DynamicMap<T, T>(obj, newObj);
            return newObj;
        }

        /// <summary>
        /// 动态自动映射
        /// </summary>
        public static void DynamicCloneTo<TSource, TDestination>(this TSource source, TDestination destination)
        {
            Mapper.DynamicMap(source, destination);
        }


        public static T To<T, TType>(this IEnumerable<TType> objects) where T : IList<TType>, new()
        {
            // Null input gives default(T), which is null for list classes;
            // new[]{1,2}.To<List<int>,int>() yields a List holding 1 and 2.
            if (objects == null) return default(T);
            var result = new T();
            foreach (var source in objects) result.Add(source);
            return result;
        }
    }
}

/*
 * Marks entity properties that take part in form data binding. It also caches, per entity type,
 * the array of marked properties so the reflection scan runs once per type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Branebex.Common.Utility;

namespace Branebex.Common
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class DataPropertyAttribute : Attribute
    {
        /// <summary>
        /// 数据字段属性
        /// </summary>
        private static Dictionary<Type, PropertyInfo[]> dataProperties = new Dictionary<Type, PropertyInfo[]>();
        /// <summary>
        /// Checks the cache, then checks again under the lock before building, so concurrent first
        /// calls for a type store one array. A type with no marked properties caches an empty
        /// array.
        /// </summary>
        public static PropertyInfo[] GetDataProperties(Type entityType)
        {
            Guard.ArgumentNotNullOrEmpty(entityType, "entityType");

            if (dataProperties.ContainsKey(entityType))
                return dataProperties[entityType];

            lock (typeof(DataPropertyAttribute))
            {
                if (dataProperties.ContainsKey(entityType))
                    return dataProperties[entityType];

                //返回包含DataPropertyAttribute的属性的数组
                var properties = entityType.GetProperties().Where(property => property.GetCustomAttributes(typeof(DataPropertyAttribute), true).Any()).ToArray();
                dataProperties[entityType] = properties;
                return properties;
            }
        }
    }
}

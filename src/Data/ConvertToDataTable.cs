/*
 * Builds a DataTable for bulk copying from a typed collection: each readable, non-indexed public
 * property of T becomes a column of the same name, and each item becomes a row. SqlDbTypeConvertor
 * maps .NET types to SQL Server column type names, and with scalarOnly it decides which properties
 * are kept. Each Nullable value type shares the name of its underlying type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Branebex.Common.Data
{
    /// <summary>
    /// 把实体集合转换成可批量复制（SqlBulkCopy）的DataTable
    /// </summary>
    public static class ConvertToDataTable
    {
        /// <summary>
        /// .NET类型对应的SQL Server字段类型，Nullable类型对应其基础类型的字段类型
        /// </summary>
        public static readonly Dictionary<Type, string> SqlDbTypeConvertor = CreateSqlDbTypeConvertor();

        private static Dictionary<Type, string> CreateSqlDbTypeConvertor()
        {
            var convertor = new Dictionary<Type, string>
            {
                { typeof(string), "nvarchar(max)" },
                { typeof(char), "nchar(1)" },
                { typeof(int), "int" },
                { typeof(long), "bigint" },
                { typeof(short), "smallint" },
                { typeof(byte), "tinyint" },
                { typeof(bool), "bit" },
                { typeof(decimal), "decimal(18,6)" },
                { typeof(double), "float" },
                { typeof(float), "real" },
                { typeof(DateTime), "datetime" },
                { typeof(DateTimeOffset), "datetimeoffset" },
                { typeof(TimeSpan), "time" },
                { typeof(Guid), "uniqueidentifier" },
                { typeof(byte[]), "varbinary(max)" }
            };
            // ToList copies the keys first, because adding to the dictionary while enumerating
            // Keys would throw. Only value types get a Nullable entry.
            foreach (var type in convertor.Keys.Where(t => t.IsValueType).ToList())
            {
                convertor.Add(typeof(Nullable<>).MakeGenericType(type), convertor[type]);
            }
            return convertor;
        }

        /// <summary>
        /// 每个公共属性一列（Nullable属性取其基础类型），每个对象一行，null写成DBNull
        /// </summary>
        /// <param name="scalarOnly">true时只取有SQL Server字段类型的属性，嵌套对象和集合不成列</param>
        public static DataTable ToTable<T>(this IEnumerable<T> source, bool scalarOnly)
        {
            var dt = new DataTable(typeof(T).Name);
            // Indexers are dropped because GetValue(item, null) can't read them. With scalarOnly,
            // int? and string properties stay, while a List<int> or a nested class is left out.
            var properties = typeof(T).GetProperties()
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Where(p => !scalarOnly || SqlDbTypeConvertor.ContainsKey(p.PropertyType))
                .ToList();
            foreach (var property in properties)
            {
                // DataColumn rejects Nullable<T>, so an int? property becomes an int column whose
                // empty cells hold DBNull.
                dt.Columns.Add(property.Name, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
            }
            foreach (var item in source)
            {
                var row = dt.NewRow();
                foreach (var property in properties)
                {
                    row[property.Name] = property.GetValue(item, null) ?? DBNull.Value;
                }
                dt.Rows.Add(row);
            }
            return dt;
        }
    }
}

/*
 * Turns object sequences into flat DataTables and XML, and also joins lists, splits strings and
 * pages sequences. For a typed sequence, columns are built first from the element type's public
 * scalar properties, with one level of nested objects flattened into extra columns. One row per
 * item is then filled by matching the item's properties to those columns by name. ExpandoObject
 * sequences use dictionary keys instead of properties. The XML methods wrap the table in a DataSet
 * named root and parse its GetXml output; the paged variant runs Paging first and adds the total
 * count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Data.Linq;
using System.Reflection;
using System.Data;
using System.Dynamic;

namespace Branebex.Common.Linq
{
    public static class BranebexExtensions
    {
        #region List 转换为string
        /// <summary>
        /// 泛型List转换为 string ,用逗号分割List里面的值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="target"></param>
        /// <returns></returns>
        public static string Join<T>(this List<T> target)
        {
            StringBuilder result = new StringBuilder();
            // A comma is added before each item only once the builder already holds text, so
            // [1,2,3] gives "1,2,3" and an empty list gives "". A leading empty or null item
            // therefore adds no comma, so ["", "a"] gives "a".
            target.ForEach(obj => { if (result.Length > 0) result.Append(","); result.Append(obj); });
            return result.ToString();
        }
        #endregion
        #region 转换为List
        /// <summary>
        /// String的分割方法，可以识别指定分割符号
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="target"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
        public static List<T> Split<T>(this string target, params char[] separator)
        {
            string[] sArry = target.Split(separator);
            // Only the first piece is checked: "" or ",5" give an empty list, while "1,,2" as int
            // reaches Convert.ChangeType with "" and throws a FormatException.
            if (sArry.Length > 0 && !string.IsNullOrEmpty(sArry[0]))
            {
                List<T> reList = new List<T>();
                foreach (string s in sArry)
                {
                    // Each piece is converted as it is, with no trimming, using the current
                    // culture.
                    reList.Add((T)Convert.ChangeType(s, typeof(T)));
                }
                return reList;
            }
            return new List<T>();
        }
        #endregion
        #region 泛型转换成DataTable
        /// <summary>
        /// 多层解析的方法，能把复杂的嵌套类型数据渲染成DataTable
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        public static System.Data.DataTable ToTable<T>(this IEnumerable<T> source) where T : class
        {
            // The table is placed in a DataSet named root so its XML comes out as root with
            // dataResult elements. Because the table stays owned by that set, callers that put it
            // into another DataSet add a Copy.
            System.Data.DataTable dt = new System.Data.DataTable("dataResult");
            System.Data.DataSet ds = new System.Data.DataSet("root");
            ds.Tables.Add(dt);
            //取表结构
            getTableColumns<T>(source, ref dt);
            //加载到数据集合中
            var ldata = source.AsQueryable().ToList();
            //创建数据行
            if (ldata.Count > 0)
            {
                // Columns were already built from T before this check, so an empty source returns
                // a table with the full schema and no rows; the source is enumerated into a list
                // once, here.
                getTableRows<T>(ldata, ref dt);
            }
            return dt;
        }
        /// <summary>
        /// 针对动态类型的ExpandoObject类型集合进行转换
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static System.Data.DataTable ToTable(this IEnumerable<ExpandoObject> source)
        {
            // Unlike the typed overload, an empty source gives a table with no columns at all,
            // because columns come from the first object.
            System.Data.DataTable dt = new System.Data.DataTable("dataResult");
            System.Data.DataSet ds = new System.Data.DataSet("root");
            ds.Tables.Add(dt);
            //加载到数据集合中
            var ldata = source.AsQueryable().ToList();
            // Columns come from the first object's keys; a later object's new key adds its column
            // when the row is filled.
            if (ldata.Count > 0)
            {
                //取表结构
                getTableColumns(ldata[0],ref dt);
                //创建数据行
                getTableRows(ldata,ref dt);
            }
            return dt;
        }
        /// <summary>
        /// 直接把IEnumerable<T>对象转成XElement
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        public static XElement ToXml<T>(this IEnumerable<T> source) where T : class
        {
            System.Data.DataSet ds = new System.Data.DataSet("root");
            // A DataTable can belong to only one DataSet, and the one from ToTable already sits in
            // its own root set, so a copy is added here; the result parses to a root element
            // holding one dataResult element per row.
            ds.Tables.Add(source.ToTable<T>().Copy());
            return XElement.Parse(ds.GetXml());
        }

        /// <summary>
        /// Reads the declared element type, not each item's runtime type, so properties that exist
        /// only on derived items get no column.
        /// </summary>
        private static void getTableColumns<T>(IEnumerable<T> source, ref System.Data.DataTable dt) where T : class
        {
            Type elemntType = source.AsQueryable().ElementType;
            if (elemntType.IsClass || elemntType.IsInterface)
            {
                PropertyInfo[] properties = elemntType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
                foreach (PropertyInfo pinfo in properties)
                {
                    // Value types, including enums, DateTime and Nullable<>, and types whose name
                    // starts with "String" count as scalar and become columns; anything else is
                    // treated as a nested object.
                    if (pinfo.PropertyType.IsValueType || pinfo.PropertyType.Name.StartsWith("String")) //只处理值类型数据
                    {
                        dt.Columns.Add(pinfo.Name, getObjectTypeOrDefault(pinfo));
                    }
                    else
                    {//执行二级解析 20130701
                        // Only one nested level is flattened: scalar properties of the nested type
                        // become columns under their own name with no prefix, and objects deeper
                        // inside it are ignored. For example, Order.Customer.Name becomes a column
                        // Name.
                        Type ctype = pinfo.PropertyType;
                        PropertyInfo[] childProperties = ctype.GetProperties(BindingFlags.Instance | BindingFlags.Public);
                        foreach (PropertyInfo pi in childProperties)
                        {
                            if (pi.PropertyType.IsValueType || pi.PropertyType.Name.StartsWith("String")) //只处理值类型数据
                            {
                                // Nested property names that clash with an existing column or a
                                // top-level property are skipped, so the first column with that
                                // name wins and a top-level property always keeps its own.
                                if (!dt.Columns.Contains(pi.Name) && !properties.Any(p => p.Name == pi.Name))
                                {
                                    dt.Columns.Add(pi.Name, getObjectTypeOrDefault(pi));
                                }

                            }
                        }
                    }

                }

            }
        }
        /// <summary>
        /// Columns come from the first object's keys and are added without a type, so DataColumn's
        /// default type, string, applies to each.
        /// </summary>
        private static void getTableColumns(ExpandoObject obj,ref System.Data.DataTable dt)
        {
            ICollection<string> lcollection = ((IDictionary<string,object>)obj).Keys;
            foreach (string key in lcollection)
            {
                dt.Columns.Add(key);
            }
        }
        /// <summary>
        /// Uses the runtime type of a given first item and of its nested values rather than the
        /// declared type; a null first item adds no columns.
        /// </summary>
        private static void getTableColumns<T>(T firstSource, ref System.Data.DataTable dt) where T : class
        {
            if (firstSource == null)
            {
                return;
            }
            Type elemntType = firstSource.GetType();
            if (elemntType.IsClass)
            {
                PropertyInfo[] properties = elemntType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
                foreach (PropertyInfo pinfo in properties)
                {
                    if (pinfo.PropertyType.IsValueType || pinfo.PropertyType.Name.StartsWith("String")) //只处理值类型数据
                    {
                        dt.Columns.Add(pinfo.Name, getObjectTypeOrDefault(pinfo));
                    }
                    else //针对复合类型执行解析
                    {
                        var obj = pinfo.GetValue(firstSource,null);
                        // A null complex property on the first item falls back to the declared type.
                        Type childtype = obj?.GetType() ?? pinfo.PropertyType;
                        PropertyInfo[] cproperties = childtype.GetProperties(BindingFlags.Instance | BindingFlags.Public);
                        foreach (PropertyInfo cpi in cproperties)
                        {
                            if (cpi.PropertyType.IsValueType || cpi.PropertyType.Name.StartsWith("String"))
                            {
                                if (!dt.Columns.Contains(cpi.Name) && !properties.Any(p => p.Name == cpi.Name))
                                {
                                    dt.Columns.Add(cpi.Name, getObjectTypeOrDefault(cpi));
                                }
                            }
                        }
                    }
                }

            }
        }
        /// <summary>
        /// DataColumn does not accept Nullable&lt;&gt; types, so a property such as int? gets an
        /// int column, found through the Nullable type's Value property.
        /// </summary>
        private static Type getObjectTypeOrDefault(PropertyInfo pinfo)
        {
            if (!pinfo.PropertyType.Name.StartsWith("Nullable"))
            {
                return pinfo.PropertyType;
            }
            else
            {
                var type =pinfo.PropertyType;
                PropertyInfo property = type.GetProperty("Value");
                return property.PropertyType;
            }
        }
        /// <summary>
        /// Each item's runtime type is read, but values are written only into columns that already
        /// exist, matched by name, so the schema built from T decides what is kept.
        /// </summary>
        private static void getTableRows<T>(List<T> Sources, ref System.Data.DataTable dt) where T : class
        {
            foreach (var item in Sources)
            {
                Type elemntType = item.GetType();
                System.Data.DataRow dr = dt.NewRow();
                if (elemntType.IsClass)
                {
                    PropertyInfo[] properties = elemntType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
                    foreach (PropertyInfo pinfo in properties)
                    {
                        if (pinfo.PropertyType.IsValueType || pinfo.PropertyType.Name.StartsWith("String")) //只处理值类型数据
                        {
                            // Properties that only a derived item has get no column, so they are skipped.
                            if (dt.Columns.Contains(pinfo.Name)) dr[pinfo.Name] = getObjectValueOrDefault(item, pinfo);

                        }
                        else //执行二级的解析
                        {
                            var childItem = pinfo.GetValue(item, null);
                            // A null complex property leaves its columns empty in this row.
                            if (childItem == null) continue;
                            Type ctype = childItem.GetType();
                            PropertyInfo[] cproperties = ctype.GetProperties(BindingFlags.Instance | BindingFlags.Public);
                            foreach (PropertyInfo cpi in cproperties)
                            {
                                if ((cpi.PropertyType.IsValueType || cpi.PropertyType.Name.StartsWith("String")) && dt.Columns.Contains(cpi.Name) && !properties.Any(p => p.Name == cpi.Name)) //只处理值类型数据
                                {
                                    // When nested names clash, a later nested property overwrites
                                    // the value in the same column; a top-level property keeps its own.
                                    dr[cpi.Name] = getObjectValueOrDefault(childItem, cpi);
                                }
                            }


                        }
                    }
                    // The row is added after both top-level and nested values are written; cells
                    // that nothing filled stay DBNull.
                    dt.Rows.Add(dr);
                }
            }
        }
        /// <summary>
        /// Each key's value is copied straight from the dictionary; a key missing from one object
        /// leaves that cell DBNull in its row.
        /// </summary>
        private static void getTableRows(List<ExpandoObject> Sources,ref System.Data.DataTable dt)
        {
            foreach (var s in Sources)
            {
                ICollection<string> lcollection = ((IDictionary<string,object>)s).Keys;
                //填加数据
                DataRow dr = dt.NewRow();
                foreach (string key in lcollection)
                {
                    // Every value is assigned by key; a key the first object lacked gets its column here.
                    if (!dt.Columns.Contains(key)) dt.Columns.Add(key);
                    dr[key] = ((IDictionary<string,object>)s)[key];
                }
                dt.Rows.Add(dr);
            }
        }
        /// <summary>
        /// For a Nullable&lt;&gt; property, a null value becomes DBNull.Value, which is how a
        /// DataRow marks missing data; other properties return whatever the getter returns.
        /// </summary>
        private static object getObjectValueOrDefault(object oparent, PropertyInfo pinfo)
        {
            object o;
            if (!pinfo.PropertyType.Name.StartsWith("Nullable"))
            {
                o = pinfo.GetValue(oparent, null);
            }
            else
            {
                PropertyInfo property = pinfo.PropertyType.GetProperty("Value");
                var tmp = pinfo.GetValue(oparent, null);
                if (tmp == null) o = DBNull.Value;
                else
                {
                    var temp = property.GetValue(tmp,null);
                    o = temp == null ? DBNull.Value : temp;
                }
            }
            return o;
        }
        #endregion

        #region 转换为XElement
        /// <summary>
        /// 直接输出一个DataSet的 XElement
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static XElement ToXml(this System.Data.DataSet source)
        {
            // The root element is named after the DataSet, and each row becomes an element named
            // after its table.
            return XElement.Parse(source.GetXml());
        }
        public static XElement ToPageXml<T>(this IEnumerable<T> source, int pageIndex, int pageSize) where T : class
        {
            // Result shape: root holds Data, which contains the page's dataResult elements, and
            // AllCount, which holds the size of the whole source. For example, 45 items with
            // pageIndex 2 and pageSize 20 give rows 21 to 40 and AllCount 45.
            XElement xele = new XElement("root");
            System.Data.DataSet ds = new System.Data.DataSet("root");
            ds.Tables.Add(Paging(source.AsQueryable(), pageIndex, pageSize).ToTable().Copy());
            XElement sourceele = XElement.Parse(ds.GetXml());
            xele.Add(new XElement("Data",
                sourceele.Elements("dataResult")
                ));
            // Count enumerates the full source a second time, separately from the page query.
            xele.Add(new XElement("AllCount", source.AsQueryable().Count()));
            return xele;
        }
        #endregion

        #region 分页
        //分页
        public static IEnumerable<TEntity> Paging<TEntity>(this IEnumerable<TEntity> entities
            ,int pageIndex ,int pageSize)
        {
            // Page numbers are one-based; values below 1 are treated as page 1.
            if (pageIndex < 1) pageIndex = 1;
            // For example, pageIndex 3 with pageSize 10 skips 20 and takes items 21 to 30; a page
            // past the end yields an empty sequence.
            int skipReccount = (pageIndex - 1) * pageSize;

            // Skip and Take are deferred, so the source is read only when the result is
            // enumerated.
            var result = entities.Skip(skipReccount).Take(pageSize);
            return result;
        }
        #endregion
    }
}

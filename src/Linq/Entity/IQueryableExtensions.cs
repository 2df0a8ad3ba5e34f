/*
 * Extension methods that add dynamic filtering, ordering, paging and export on top of Entity
 * Framework queries. ToGridResultSet reads a pending sort from the HTTP session, applies it once,
 * clears it, then pages the rows and counts them. DynamicWhere, DynamicInWhere and Map pass the
 * query to ExpressionFactory, which builds the predicates. GetParamters, GetConnection and
 * GetConnectionKey read non-public Entity Framework members by name through reflection to reach
 * the object query and its context. ToDataTable turns a materialised list into a DataTable whose
 * columns come from the first item's properties.
 */
namespace Branebex.Common.Linq.Entity
{
    using System;
    using System.Collections;
    using System.ComponentModel.DataAnnotations;
    using System.Data;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.Core.Objects;
    using System.Linq;
    using System.Linq.Dynamic.Core;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Web;
    using System.Collections.Generic;
    using System.Data.Common;

    public static class IQueryableExtensions
    {
        /// <summary>
        /// Wraps the query in an ExpressionFactory so callers can build typed expressions against
        /// its element type.
        /// </summary>
        public static ExpressionFactory<TSource> Map<TSource>(this IQueryable<TSource> queryable)
        {
            return new ExpressionFactory<TSource>(queryable);
        }

        public static IQueryable<TEntity> Include<TEntity, TProperty>(
            this IDbSet<TEntity> queryable,
            Expression<Func<TEntity, TProperty>> path)
            where TEntity : class 
        {
            // Include is applied only when the set is really a DbQuery; any other IDbSet comes
            // back unchanged, without eager loading.
            DbQuery<TEntity> query = queryable as DbQuery<TEntity>;
            if (query != null)
            {
                return query.Include(path);
            }
            return queryable;
        }

        public static IQueryable<KEntity> OfType<TEntity,KEntity>(this IQueryable<TEntity> queryable)
            where TEntity : class
            where KEntity : class,TEntity 
        {
            // A DbQuery uses its own OfType; any other source falls back to Queryable.OfType.
            DbQuery<TEntity> query = queryable as DbQuery<TEntity>;
            if (query != null)
            {
                return query.OfType<KEntity>();
            }
            return queryable.OfType<KEntity>();
        }

        public static IGridResultSet<TEntity> ToGridResultSet<TEntity>(
            this IQueryable<TEntity> dataSource,
            int? pageIndex=null,
            int? pageSize=null)            
        {
            // The sort stored under this session key is used by one call only: it is cleared after
            // being applied, so a later grid request is not re-sorted by it.
            OrderByStatementView orderBy = (OrderByStatementView)HttpContext.Current.Session["Branebex_Common_Linq_Entity_CurOrderby"];
            if (orderBy != null) 
            {
                if (orderBy.isAsc)
                {
                    // The dynamic LINQ OrderBy takes a string, so a stored OrderBy of "Name"
                    // becomes "Name desc" on the descending branch.
                    dataSource = dataSource.OrderBy(orderBy.OrderBy);
                }
                else 
                {
                    dataSource = dataSource.OrderBy(orderBy.OrderBy+" desc");
                }
                HttpContext.Current.Session["Branebex_Common_Linq_Entity_CurOrderby"] = null;
            }
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Example: pageIndex 2 and pageSize 10 skip 20 rows and take 10, while total
                // counts every row of the ordered query, not only that page.
                return new GridResultSet<TEntity>()
                {
                    rows = dataSource.Skip(pageIndex.Value * pageSize.Value).Take(pageSize.Value).ToList(),
                    total = dataSource.Count(),
                };
            }
            else 
            {
                GridResultSet<TEntity> g = new GridResultSet<TEntity>
                {
                    rows = dataSource.ToList()
                };

                // Without both paging values every row is loaded, so total is just the size of the
                // loaded list.
                g.total = g.rows.Count;
                return g;
            }
        }


        public static IQueryable<TEntity> DynamicWhere<TEntity>(
            this IQueryable<TEntity> dataSource,
            string propertyName,
            string comparer,
            object value)
        { 
            // The factory turns the property name, comparer and value into a predicate on the
            // query's element type, which Where then adds to the query.
            var expFactory = new ExpressionFactory<TEntity>(dataSource);
            return dataSource.Where(expFactory.DynamicExpression( propertyName, comparer, value));
        }


        public static IQueryable<TEntity> DynamicInWhere<TEntity,TListType>(
            this IQueryable<TEntity> dataSource,
            string propertyName,
            IList<TListType> value)
        {
            // The factory builds a predicate that matches the named property against the values in
            // the list.
            var expFactory = new ExpressionFactory<TEntity>(dataSource);
            return dataSource.Where(expFactory.DynamicInExpression(propertyName, value));
        }


        /// <param name="pageIndex">从第0页开始</param>
        public static PageList<TEntity> ToPageList<TEntity>(this IQueryable<TEntity> query,
            int? pageIndex, int? pageSize)
        {
            return new PageList<TEntity>(query, pageIndex, pageSize);
        }
        
        /// <summary>
        /// 获取参数值
        /// </summary>
        /// <remarks>linq最终生成的SQl中所有参数的值</remarks>
        public static ObjectParameterCollection GetParamters<TEntity>(this IQueryable<TEntity> linqBody)
        {
            // The underlying Entity Framework object is kept in a non-public field, "_internalSet"
            // for a set and "_internalQuery" for a query, so both names are tried in turn.
            FieldInfo oInternalSet = linqBody.GetType()
                .GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(f => f.Name.Equals("_internalSet")).FirstOrDefault();
            if (oInternalSet == null)
            {
                oInternalSet = linqBody.GetType()
                .GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(f => f.Name.Equals("_internalQuery")).FirstOrDefault();
            }
            var oQuery = oInternalSet.GetValue(linqBody);
            var objectQuery = oQuery.GetType().GetProperties()
                .Where(f => f.Name.Equals("ObjectQuery")).FirstOrDefault();
            // The ObjectQuery of the wrapped query holds the parameter collection that is
            // returned.
            var linQSql = objectQuery.GetValue(oQuery, null) as ObjectQuery<TEntity>;
            return linQSql.Parameters;
        }

        public static IDbConnection GetConnection(this IQueryable queryable)
        {

            // The same field lookup as GetParamters reaches the internal query, which then leads
            // to its InternalContext and that context's Connection property.
            FieldInfo oInternalSet = queryable.GetType()
                .GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(f => f.Name.Equals("_internalSet")).FirstOrDefault();
            if (oInternalSet == null)
            {
                oInternalSet = queryable.GetType()
                .GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(f => f.Name.Equals("_internalQuery")).FirstOrDefault();
            }
            var oQuery = oInternalSet.GetValue(queryable);
            var internalContext = oQuery.GetType().GetProperties()
                .Where(f => f.Name.Equals("InternalContext")).FirstOrDefault();
            var context = internalContext.GetValue(oQuery, null);
            var conn = context.GetType().GetProperties().Where(p => p.Name.Equals("Connection")).FirstOrDefault();
            return (IDbConnection)conn.GetValue(context, null);
        }


        public static string GetConnectionKey(this IQueryable queryable)
        {

            // Follows the path of GetConnection as far as the internal context, then reads its
            // ConnectionStringName instead of the connection.
            FieldInfo oInternalSet = queryable.GetType()
                .GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(f => f.Name.Equals("_internalSet")).FirstOrDefault();
            if (oInternalSet == null)
            {
                oInternalSet = queryable.GetType()
                .GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(f => f.Name.Equals("_internalQuery")).FirstOrDefault();
            }
            var oQuery = oInternalSet.GetValue(queryable);
            var internalContext = oQuery.GetType().GetProperties()
                .Where(f => f.Name.Equals("InternalContext")).FirstOrDefault();
            var context = internalContext.GetValue(oQuery, null);          
            var conn = context.GetType().GetProperty(
                "ConnectionStringName",
                BindingFlags.Instance | BindingFlags.Public);              
            return conn.GetValue(context, null).ToString();
        }

        public static string GetDbConnectionKey(this System.Data.Entity.DbContext db) 
        {
            // The DbContext keeps its internal context in the private field "_internalContext",
            // which exposes ConnectionStringName.
            FieldInfo oInternalSet = typeof(System.Data.Entity.DbContext).GetField(
                "_internalContext", BindingFlags.Instance | BindingFlags.NonPublic);
            var context = oInternalSet.GetValue(db);

            var conn = context.GetType().GetProperty(
                "ConnectionStringName",
                BindingFlags.Instance | BindingFlags.Public);              
            return conn.GetValue(context, null).ToString();
        }



        /// <summary>
        /// Unlike the string-based dynamic OrderBy, this takes a single public property name and a
        /// direction flag and builds a strongly typed sort.
        /// </summary>
        public static IQueryable<T> OrderBy<T>(
            this IQueryable<T> source, 
            string propertyName, 
            bool ascending) where T : class
        {
            Type type = typeof(T);
            PropertyInfo property = type.GetProperty(propertyName);
            // Type.GetProperty with only a name matches a public property and is case-sensitive,
            // so "name" does not find "Name".
            if (property == null) throw new ArgumentException("propertyName", "Not Exist");
            ParameterExpression paramterExpression = Expression.Parameter(type, "p");

            Expression propertyAccessExpression = Expression.MakeMemberAccess(paramterExpression, property);
            // Builds the lambda p => p.Property, which becomes the key selector of the sort.
            var orderByExpression = Expression.Lambda(propertyAccessExpression, paramterExpression);
            string orderByName = ascending ? "OrderBy" : "OrderByDescending";
            // Example: propertyName "Age" of type int with ascending false yields
            // Queryable.OrderByDescending<T, int>(source, p => p.Age); the quoted lambda keeps it
            // an expression tree the provider can translate.
            MethodCallExpression resultExp =
                Expression.Call(typeof(Queryable), orderByName, new Type[] { type, property.PropertyType }, source.Expression,
                                Expression.Quote(orderByExpression));
            return source.Provider.CreateQuery<T>(resultExp);
        }

        #region 实体转换为DataTable
        /// <summary>
        /// 实体转换为DataTable
        /// </summary>
        /// <typeparam name="T">数据源实体类型</typeparam>
        /// <param name="list">数据源实体</param>
        /// <returns>转换后的datatable</returns>
        public static DataTable ToDataTable<T>(this List<T> list)
        {
            DataTable dt = new DataTable();

            // An empty list yields a DataTable with no columns and no rows.
            if (list.Count > 0)
            {
                // Columns follow the runtime type of the first item, so every item is read through
                // that type's properties in the same order.
                PropertyInfo[] propertys = list[0].GetType().GetProperties();

                foreach (PropertyInfo pi in propertys)
                {
                    // A nullable property type such as int? gets a column of its underlying type.
                    dt.Columns.Add(pi.Name, Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType);
                }

                for (int i = 0; i < list.Count; i++)
                {
                    // Values are collected in property order so that each array slot matches the
                    // column added at the same position.
                    ArrayList tempList = new ArrayList();
                    foreach (PropertyInfo pi in propertys)
                    {
                        object obj = pi.GetValue(list[i], null);
                        tempList.Add(obj);
                    }
                    object[] array = tempList.ToArray();

                    // Passing true accepts changes, so loaded rows are in the Unchanged state
                    // rather than Added.
                    dt.LoadDataRow(array, true);
                }
            }

            return dt;
        }

        #endregion
    }
}

/*
 * Raw ADO.NET helpers that sit beside Entity Framework. The SelectByKeys overloads fetch entities
 * matching a list of keys: they bulk-copy the keys into a SQL Server global temp table, inner-join
 * it to the entity's table or to the SQL text of an IQueryable, map the rows back by reflection,
 * then drop the temp table. Each overload takes its SqlConnection from SqlConnectionManager when
 * DbConnectionManager reports a global connection, otherwise from the query itself, and closes it
 * only in that second case. ParseDataReaderToEntity must consume and close the reader before the
 * same command is reused for the drop. The remaining methods batch-delete through
 * EntityFramework.Extensions, delete one row by key, list a table's columns and resolve a
 * DbContext connection by naming convention.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Mapping;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using EntityFramework.Extensions;
using Branebex.Common.Linq.DB;


namespace Branebex.Common.Linq.Entity
{
    public static class EFModelExt
    {
        /// <summary>
        /// 根据keys集合，查询匹配的记录
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <typeparam name="TKeys"></typeparam>
        /// <param name="queryable"></param>
        /// <param name="keyList"></param>
        /// <returns></returns>
        public static IList<TEntity> SelectByKeys<TEntity, TKeys>( this IQueryable<TEntity> queryable , IEnumerable<TKeys> keyList ) where TEntity : class
        {
            // TKeys must be a reference type whose type name does not start with "String", because
            // its simple-typed properties become the join columns. A plain list of ints or strings
            // is rejected here and belongs to the singleKey overloads.
            Type keyType = typeof(TKeys);
            IList<TEntity> result = new List<TEntity>();

            //驗證鍵值類型：複雜類型
            if ( keyType.IsValueType || keyType.Name.StartsWith("String") )
                throw new EntityException("keyList参数必须是复杂类型的列表。");

            // A GUID without dashes gives 32 hex characters, so each call gets its own
            // "##SelectTemp…" name. The ## prefix makes it a SQL Server global temp table, visible
            // to other sessions, which is why it is dropped explicitly after the read.
            string randomStr = Guid.NewGuid().ToString().Replace("-", "");
            string tempTableName = "##SelectTemp" + randomStr;

            //檢查DbContext是否已啟用連接管理器
            SqlConnection DB;
            // With a global connection started, the connection comes from SqlConnectionManager
            // under the key the query reports and stays owned by that manager. Otherwise the
            // query's own connection is cast to SqlConnection, so a non-SQL Server provider fails
            // here, and that connection is closed at the end.
            if ( DbConnectionManager.IsGlobalConnectionStarted )
            {
                var connectionKey = queryable.GetConnectionKey();
                DB = SqlConnectionManager.GetConnection(connectionKey);
            }
            else
            {
                DB = (SqlConnection)queryable.GetConnection();
            }
            // Collected now because the query's SQL text, embedded below, refers to these
            // parameters by name and the command has to supply the same names and values.
            var objParamter = queryable.GetParamters<TEntity>();

            // The temp table is filled before the select runs. The ON clause below expects it to
            // hold one column per simple key property, named exactly like that property.
            DB.BulkCopyToTempTable<TKeys>(tempTableName, keyList);

            // queryable.ToString() yields the query's generated SQL, wrapped as derived table t so
            // any Where or Select already in the query still applies. Only t's columns are
            // returned, never the temp table's.
            string cmdText = @"
select t.* 
from (
    " + queryable.ToString() + @"
) t 
inner join " + tempTableName + " tmp on ";

            string whereCondition = "";
            // Builds the ON clause from every property of TKeys whose type is a value type or
            // whose type name starts with "String"; other properties are skipped. Example: a key
            // class with OrderId (int), Code (string) and Lines (a list) gives
            // "t.[OrderId]=tmp.[OrderId] and t.[Code]=tmp.[Code]".
            foreach ( var propInfo in keyType.GetProperties() )
            {
                //仅支持基础类型的键值
                if ( propInfo.PropertyType.IsValueType || propInfo.PropertyType.Name.StartsWith("String") )
                {
                    string colName = propInfo.Name;
                    if ( whereCondition != "" )
                        whereCondition = whereCondition + " and ";
                    whereCondition = whereCondition + "t.[" + colName + "]=tmp.[" + colName + "]";
                }
            }

            cmdText = cmdText + whereCondition;
            SqlCommand cmd = new SqlCommand(cmdText, DB);
            // CommandTimeout is in seconds, so 12000 allows 200 minutes, a little over three
            // hours.
            cmd.CommandTimeout = 12000;
            cmd.CommandType = CommandType.Text;
            //追加參數
            foreach ( var item in objParamter )
            {
                SqlParameter prm = new SqlParameter();
                prm.ParameterName = item.Name;
                prm.Value = item.Value;
                cmd.Parameters.Add(prm);
            }

            // ParseDataReaderToEntity closes the reader in its finally block. That must happen
            // before the same command runs the drop, since a SqlConnection without multiple active
            // result sets refuses a second command while a reader is open.
            SqlDataReader reader = cmd.ExecuteReader();
            // Passing the query expression lets the mapper use the query's own Select projection,
            // when it has one, to read columns by position instead of by name.
            result = ParseDataReaderToEntity<TEntity>(queryable.Expression, reader);
            cmd.CommandText = "drop table " + tempTableName;
            cmd.CommandType = CommandType.Text;
            cmd.ExecuteNonQuery();

            //檢查DbContext是否已啟用連接管理器
            if ( !DbConnectionManager.IsGlobalConnectionStarted )
            {
                // A connection owned by the global manager is left open for its other users; only
                // a connection taken from the query is closed here.
                DB.Close();
            }

            return result;
        }

        /// <summary>
        /// 解析SqlDataReader
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="reader"></param>
        /// <returns></returns>
        static List<TEntity> ParseDataReaderToEntity<TEntity>( SqlDataReader reader )
        {
            List<TEntity> result = new List<TEntity>();
            Type entityType = typeof(TEntity);
            try
            {
                // Rows are mapped by column name: each public property of TEntity is looked up in
                // the reader under its own property name.
                PropertyInfo[] properties = entityType.GetProperties();
                while ( reader.Read() )
                {
                    TEntity resultItem;
                    // Type names containing "<>f__AnonymousType" mark C# anonymous types, whose
                    // properties have no setters. Those are built through their constructor, while
                    // other types are created empty and then filled through their setters.
                    if ( !entityType.Name.Contains("<>f__AnonymousType") )
                    {
                        // Assembly.CreateInstance by full name needs a public parameterless
                        // constructor on TEntity.
                        resultItem = (TEntity)entityType.Assembly.CreateInstance(entityType.FullName);
                        for ( int i = 0 ; i < properties.Length ; i++ )
                        {
                            try
                            {
                                // A property whose column is absent, or whose value cannot be
                                // assigned (for example DBNull into an int), is left at its
                                // default. The empty catch keeps the rest of the row mapping
                                // going.
                                properties[i].SetValue(resultItem , reader[properties[i].Name] , null);
                            }
                            catch
                            {
                            }
                        }
                    }
                    else
                    {
                        object[] constructArgs = new object[properties.Length];
                        for ( int k = 0 ; k < properties.Length ; k++ )
                        {
                            // Arguments are filled in GetProperties order, which has to line up
                            // with the anonymous type's constructor parameter order.
                            constructArgs[k] = reader[properties[k].Name];
                        }
                        resultItem = (TEntity)Activator.CreateInstance(entityType , constructArgs);
                    }
                    result.Add(resultItem);
                }
            }
            catch
            {
                // The catch only rethrows, and the finally closes the reader whether mapping
                // succeeds or throws.
                throw;
            }
            finally
            {
                reader.Close();
            }
            return result;
        }

        /// <summary>
        /// 解析SqlDataReader
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="queryExpression"></param>
        /// <param name="reader"></param>
        /// <returns></returns>
        static List<TEntity> ParseDataReaderToEntity<TEntity>( Expression queryExpression , SqlDataReader reader )
        {
            //檢查queryExpression是否是最基本的表達式
            if ( queryExpression.NodeType != ExpressionType.Call )
                return ParseDataReaderToEntity<TEntity>(reader);

            //檢查是否是select操作的方法表達式
            if ( ( ( (MethodCallExpression)queryExpression ).Method.Name != "Select" ) || ( ( (MethodCallExpression)queryExpression ).Arguments.Count != 2 ) )
                return ParseDataReaderToEntity<TEntity>(reader);

            //檢查參數是否是表達式樹
            if ( ( (MethodCallExpression)queryExpression ).Arguments[1].NodeType != ExpressionType.Quote )
                return ParseDataReaderToEntity<TEntity>(reader);

            // Reached only when the query's outermost node is a two-argument Select whose second
            // argument is a quoted expression. Any other shape has already fallen back to
            // name-based mapping.
            var operand = ( (UnaryExpression)( (MethodCallExpression)queryExpression ).Arguments[1] ).Operand;
            // 檢查是否包含Lambda
            if ( operand.NodeType != ExpressionType.Lambda )
                return ParseDataReaderToEntity<TEntity>(reader);
            // 檢查主體Lambda是否是MemberInit
            var body = ( (LambdaExpression)operand ).Body;
            // Only a body of the form new T { A = …, B = … } is handled by position. x => new T {
            // Id = x.Id } gets past this check, while x => x or new { x.Id } fall back to
            // name-based mapping.
            if ( body.NodeType != ExpressionType.MemberInit )
                return ParseDataReaderToEntity<TEntity>(reader);

            //解析查詢語句中實際的select欄位
            var propBindings = ( (MemberInitExpression)body ).Bindings;
            //解析泛型實體類型的屬性成員
            List<TEntity> result = new List<TEntity>();
            Type entityType = typeof(TEntity);
            try
            {
                while ( reader.Read() )
                {
                    TEntity resultItem;

                    //計算reader中實際欄位數 與 實際查詢屬性數的差
                    var skipNum = reader.FieldCount - propBindings.Count;

                    //按實際查詢的屬性 重構對象
                    if ( !entityType.Name.Contains("<>f__AnonymousType") )
                    {
                        resultItem = (TEntity)entityType.Assembly.CreateInstance(entityType.FullName);
                        // The projected columns are taken to be the last propBindings.Count
                        // columns of the reader. Example: with 5 fields and 3 bindings, skipNum is
                        // 2 and binding i reads column i + 2. Binding order in the lambda must
                        // therefore match the column order of the generated SQL.
                        for ( int i = 0 ; i < propBindings.Count ; i++ )
                        {
                            try
                            {
                                ( (PropertyInfo)propBindings[i].Member ).SetValue(resultItem , reader[i + skipNum] , null);
                            }
                            catch
                            {
                            }
                        }
                    }
                    else
                    {
                        object[] constructArgs = new object[propBindings.Count];
                        for ( int k = 0 ; k < propBindings.Count ; k++ )
                        {
                            constructArgs[k] = reader[k];
                        }
                        resultItem = (TEntity)Activator.CreateInstance(entityType , constructArgs);
                    }
                    result.Add(resultItem);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                reader.Close();
            }

            return result;
        }

        /// <summary>
        /// 根据keys集合，查询匹配的记录
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <typeparam name="TKeys"></typeparam>
        /// <param name="dbSet"></param>
        /// <param name="keyList"></param>
        /// <returns></returns>
        public static IList<TEntity> SelectByKeys<TEntity, TKeys>( this DbSet<TEntity> dbSet , IEnumerable<TKeys> keyList ) where TEntity : class
        {
            Type keyType = typeof(TKeys);
            // The table name is the entity class name, so the class and the table must be named
            // alike. The select reads straight from that table, with no query filter and no
            // parameters to copy.
            string tableName = typeof(TEntity).Name;
            IList<TEntity> result = new List<TEntity>();

            //驗證鍵值類型：複雜類型
            if ( keyType.IsValueType || keyType.Name.StartsWith("String") )
                throw new EntityException("keyList参数必须是复杂类型的列表。");

            string tempTableName = "##SelectTemp" + Guid.NewGuid().ToString().Replace("-", "");

            //檢查DbContext是否已啟用連接管理器
            SqlConnection DB;
            if ( DbConnectionManager.IsGlobalConnectionStarted )
            {
                // AsQueryable is used here only to reach the connection helpers.
                var connectionKey = dbSet.AsQueryable().GetConnectionKey();
                DB = SqlConnectionManager.GetConnection(connectionKey);
            }
            else
            {
                DB = (SqlConnection)dbSet.AsQueryable().GetConnection();
            }

            DB.BulkCopyToTempTable<TKeys>(tempTableName, keyList);

            string cmdText = @"
select t.* 
from " + tableName + @" t 
inner join " + tempTableName + " tmp on ";

            string whereCondition = "";
            foreach ( var propInfo in keyType.GetProperties() )
            {
                //仅支持基础类型的键值
                if ( propInfo.PropertyType.IsValueType || propInfo.PropertyType.Name.StartsWith("String") )
                {
                    string colName = propInfo.Name;
                    if ( whereCondition != "" )
                        whereCondition = whereCondition + " and ";
                    whereCondition = whereCondition + "t.[" + colName + "]=tmp.[" + colName + "]";
                }
            }

            cmdText = cmdText + whereCondition;
            SqlCommand cmd = new SqlCommand(cmdText, DB);
            cmd.CommandTimeout = 12000;
            cmd.CommandType = CommandType.Text;
            SqlDataReader reader = cmd.ExecuteReader();
            // The name-based mapper fits here because select t.* returns the table's full row.
            result = ParseDataReaderToEntity<TEntity>(reader);
            cmd.CommandText = "drop table " + tempTableName;
            cmd.CommandType = CommandType.Text;
            cmd.ExecuteNonQuery();

            //檢查DbContext是否已啟用連接管理器
            if ( !DbConnectionManager.IsGlobalConnectionStarted )
            {
                DB.Close();
            }

            return result;
        }

        /// <summary>
        /// 根据keys集合，查询匹配的记录
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <typeparam name="TKeys"></typeparam>
        /// <param name="dbSet"></param>
        /// <param name="keyList">基础类型的数据列表，此列表的数据类型必须与表达式中表示的对象的数据类型一致。</param>
        /// <param name="singleKey">此表达式用于说明匹配某实体对象的基础类型的某属性值</param>
        /// <returns></returns>
        public static IList<TEntity> SelectByKeys<TEntity, TKeys, TMatchKey>( this DbSet<TEntity> dbSet , IEnumerable<TKeys> keyList , Expression<Func<TEntity , TMatchKey>> singleKey ) where TEntity : class
        {
            // This is the opposite rule to the composite overloads. TKeys must be a value type or
            // a type whose name starts with "String", because every key fills the single temp
            // column "TmpColumn"; a class type is rejected.
            Type keyType = typeof(TKeys);
            string tableName = typeof(TEntity).Name;
            string matchName = "";
            IList<TEntity> result = new List<TEntity>();

            //驗證鍵值類型：複雜類型
            if ( keyType.IsValueType || keyType.Name.StartsWith("String") )
                matchName = "TmpColumn";
            else
                throw new EntityException("keyList参数必须是基础类型的列表。");

            //检查singleKey是否是TEntity对象的某属性
            if ( singleKey.Body.NodeType != ExpressionType.MemberAccess )
                throw new EntityException("singleKey参数必须是MemberAccess类型的Expression");

            string tempTableName = "##SelectTemp" + Guid.NewGuid().ToString().Replace("-", "");

            //檢查DbContext是否已啟用連接管理器
            SqlConnection DB;
            if ( DbConnectionManager.IsGlobalConnectionStarted )
            {
                var connectionKey = dbSet.AsQueryable().GetConnectionKey();
                DB = SqlConnectionManager.GetConnection(connectionKey);
            }
            else
            {
                DB = (SqlConnection)dbSet.AsQueryable().GetConnection();
            }

            // The third argument names the single column the keys are copied into. The ON clause
            // below joins that column to the property singleKey points at.
            DB.BulkCopyToTempTable<TKeys>(tempTableName, keyList, matchName);

            string cmdText = @"
select t.* 
from " + tableName + @" t 
inner join " + tempTableName + " tmp on ";
            if ( matchName != "" )
            {
                // Only the member name is used. For x => x.CustomerId the clause becomes
                // "t.[CustomerId]=tmp.TmpColumn", so the property and the table column must share
                // that name.
                cmdText = cmdText + "t.[" + ( (MemberExpression)singleKey.Body ).Member.Name + "]=tmp.TmpColumn";
            }

            SqlCommand cmd = new SqlCommand(cmdText, DB);
            cmd.CommandTimeout = 12000;
            cmd.CommandType = CommandType.Text;
            SqlDataReader reader = cmd.ExecuteReader();
            result = ParseDataReaderToEntity<TEntity>(reader);
            cmd.CommandText = "drop table " + tempTableName;
            cmd.CommandType = CommandType.Text;
            cmd.ExecuteNonQuery();

            //檢查DbContext是否已啟用連接管理器
            if ( !DbConnectionManager.IsGlobalConnectionStarted )
            {
                DB.Close();
            }

            return result;
        }

        /// <summary>
        /// 根据keys集合，查询匹配的记录
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <typeparam name="TKeys"></typeparam>
        /// <param name="queryable"></param>
        /// <param name="keyList">基础类型的数据列表，此列表的数据类型必须与表达式中表示的对象的数据类型一致。</param>
        /// <param name="singleKey">此表达式用于说明匹配某实体对象的基础类型的某属性值</param>
        /// <returns></returns>
        public static IList<TEntity> SelectByKeys<TEntity, TKeys, TMatchKey>( this IQueryable<TEntity> queryable , IEnumerable<TKeys> keyList , Expression<Func<TEntity , TMatchKey>> singleKey ) where TEntity : class
        {
            Type keyType = typeof(TKeys);
            string matchName = "";
            IList<TEntity> result = new List<TEntity>();

            //驗證鍵值類型：複雜類型
            if ( keyType.IsValueType || keyType.Name.StartsWith("String") )
                matchName = "TmpColumn";
            else
                throw new EntityException("keyList参数必须是基础类型的列表。");

            //检查singleKey是否是TEntity对象的某属性
            if ( singleKey.Body.NodeType != ExpressionType.MemberAccess )
                throw new EntityException("singleKey参数必须是MemberAccess类型的Expression");

            string randomStr = Guid.NewGuid().ToString().Replace("-", "");
            // Four hex characters from a second GUID, starting at index 10, are appended to the
            // column name, giving "TmpColumn" plus four characters. The bulk copy and the ON
            // clause both use this same matchName, so they stay in step.
            string str = randomStr.Substring(10, 4);
            string tempTableName = "##SelectTemp" + Guid.NewGuid().ToString().Replace("-", "");

            //檢查DbContext是否已啟用連接管理器
            SqlConnection DB;
            if ( DbConnectionManager.IsGlobalConnectionStarted )
            {
                var connectionKey = queryable.GetConnectionKey();
                DB = SqlConnectionManager.GetConnection(connectionKey);
            }
            else
            {
                DB = (SqlConnection)queryable.GetConnection();
            }
            // As in the composite queryable overload, these parameters must travel with the
            // embedded SQL text or the select fails.
            var objParamter = queryable.GetParamters<TEntity>();

            matchName += str;
            DB.BulkCopyToTempTable<TKeys>(tempTableName, keyList, matchName);

            string cmdText = @"
select t.* 
from (
    " + queryable.ToString() + @"
) t 
inner join " + tempTableName + " tmp on ";
            if ( matchName != "" )
            {
                cmdText = cmdText + "t.[" + ( (MemberExpression)singleKey.Body ).Member.Name + "]=tmp." + matchName;
            }

            SqlCommand cmd = new SqlCommand(cmdText, DB);
            cmd.CommandTimeout = 12000;
            cmd.CommandType = CommandType.Text;
            //追加參數
            foreach ( var item in objParamter )
            {
                SqlParameter prm = new SqlParameter();
                prm.ParameterName = item.Name;
                prm.Value = item.Value;
                cmd.Parameters.Add(prm);
            }

            SqlDataReader reader = cmd.ExecuteReader();
            // The projection-aware mapper is used because the embedded query may select fewer
            // columns than TEntity has.
            result = ParseDataReaderToEntity<TEntity>(queryable.Expression, reader);
            cmd.CommandText = "drop table " + tempTableName;
            cmd.CommandType = CommandType.Text;
            cmd.ExecuteNonQuery();

            //檢查DbContext是否已啟用連接管理器
            if ( !DbConnectionManager.IsGlobalConnectionStarted )
            {
                DB.Close();
            }

            return result;
        }

        /// <summary>
        /// 根据keys集合，查询匹配的记录
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <typeparam name="TKeys"></typeparam>
        /// <param name="dbSet"></param>
        /// <param name="db"></param>
        /// <param name="keyList"></param>
        /// <param name="singleKey"></param>
        /// <returns></returns>
        public static IList<TEntity> SelectByKeys<TEntity, TKeys, TMatchKey>( this DbSet<TEntity> dbSet , SqlConnection db , IEnumerable<TKeys> keyList , Expression<Func<TEntity , TMatchKey>> singleKey ) where TEntity : class
        {
            Type keyType = typeof(TKeys);
            string tableName = typeof(TEntity).Name;
            string matchName = "";
            IList<TEntity> result = new List<TEntity>();

            //驗證鍵值類型：複雜類型
            if ( keyType.IsValueType || keyType.Name.StartsWith("String") )
                matchName = "TmpColumn";
            else
                throw new EntityException("keyList参数必须是基础类型的列表。");

            //检查singleKey是否是TEntity对象的某属性
            if ( singleKey.Body.NodeType != ExpressionType.MemberAccess )
                throw new EntityException("singleKey参数必须是MemberAccess类型的Expression");

            string tempTableName = "##SelectTemp" + Guid.NewGuid().ToString().Replace("-", "");

            // The caller supplies db and keeps ownership. This overload skips the connection
            // manager entirely, and nothing in it opens or closes the connection, so db is still
            // in the caller's hands after returning.
            db.BulkCopyToTempTable<TKeys>(tempTableName, keyList, matchName);

            string cmdText = @"
select t.* 
from " + tableName + @" t 
inner join " + tempTableName + " tmp on ";
            if ( matchName != "" )
            {
                cmdText = cmdText + "t.[" + ( (MemberExpression)singleKey.Body ).Member.Name + "]=tmp.TmpColumn";
            }

            SqlCommand cmd = new SqlCommand(cmdText, db);
            cmd.CommandTimeout = 12000;
            cmd.CommandType = CommandType.Text;
            SqlDataReader reader = cmd.ExecuteReader();
            result = ParseDataReaderToEntity<TEntity>(reader);
            cmd.CommandText = "drop table " + tempTableName;
            cmd.CommandType = CommandType.Text;
            cmd.ExecuteNonQuery();

            return result;
        }

        /// <summary>
        /// 以le表達式為條件，批量刪除記錄
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="db"></param>
        /// <param name="whereExpression"></param>
        /// <returns></returns>
        public static int Delete<TEntity>( this DbContext db, System.Linq.Expressions.Expression<Func<TEntity, bool>> whereExpression ) where TEntity : class
        {
            // The DbContext is unwrapped to its ObjectContext because the batch Delete from
            // EntityFramework.Extensions is called on an ObjectSet. The rows matching
            // whereExpression are deleted through that library, and its returned count is passed
            // back unchanged.
            ObjectContext objContext = ( (IObjectContextAdapter)db ).ObjectContext;
            var table = objContext.CreateObjectSet<TEntity>();
            return table.Delete<TEntity>(whereExpression);

        }

        /// <summary>
        /// 根据主键值，删除指定表名的记录
        /// </summary>
        /// <param name="db">SqlConnection链接对象</param>
        /// <param name="tableName">数据表名</param>
        /// <param name="keyName">主键字段名</param>
        public static void Delete( this SqlConnection db , string tableName , string keyName , object keyValue )
        {
            // The prior state is remembered so the connection is opened only if it was Closed, and
            // closed again only in that case. A connection the caller already opened stays open.
            ConnectionState currentConnectionState = db.State;

            //打开数据库链接，同时记录链接是否之前状态
            if ( currentConnectionState == ConnectionState.Closed )
            {
                db.Open();
            }

            // tableName and keyName are placed into the command text exactly as given; only the
            // key value travels as a parameter.
            string cmdText = "delete from " + tableName + " where " + keyName + "=@keyValue";

            SqlCommand cmd = new SqlCommand(cmdText, db); cmd.CommandTimeout = 12000;
            cmd.CommandType = CommandType.Text;

            // The parameter is typed UniqueIdentifier, so keyValue is expected to be a Guid.
            cmd.Parameters.Add("@keyValue" , System.Data.SqlDbType.UniqueIdentifier);
            cmd.Parameters[0].IsNullable = true;
            cmd.Parameters[0].Value = keyValue;
            cmd.ExecuteNonQuery();

            if ( currentConnectionState == ConnectionState.Closed )
            {
                db.Close();
            }
        }

        /// <summary>
        /// 使用SqlConnection查询指定表名详细字段信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static List<string> GetTableColumns( this SqlConnection db , string tableName )
        {
            ConnectionState currentConnectionState = db.State;

            //打开数据库链接，同时记录链接是否之前状态
            if ( currentConnectionState == ConnectionState.Closed )
            {
                db.Open();
            }
            //查询表的详细字段信息
            var sqlCmd = @"
select * from syscolumns c 
inner join sysobjects o on c.id=o.id 
where o.xtype='U' and o.name=@tableName 
order by colid";

            SqlDataAdapter da = new SqlDataAdapter(sqlCmd , db);
            // A null tableName is sent as DBNull. Under default ANSI null handling "o.name = NULL"
            // matches no row, so the result is an empty list.
            da.SelectCommand.Parameters.AddWithValue("@tableName" , (object)tableName ?? DBNull.Value);
            DataTable dt = new DataTable();
            da.Fill(dt);
            if ( currentConnectionState == ConnectionState.Closed )
            {
                db.Close();
            }

            // select * yields a name column from both syscolumns and sysobjects, and the DataTable
            // renames the second one. "name" is therefore the column name from syscolumns, not the
            // table name.
            return dt.AsEnumerable().Select(x => x.Field<string>("name")).ToList();
        }

        /// <summary>
        /// 获取与TEntity类匹配的 DbContext类对应的链接对象。
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <returns>返回对应的SqlConnection链接对象。</returns>
        public static SqlConnection GetConnections<TEntity>()
        {
            // Repository types are searched only in the assembly that contains this class.
            Assembly thisAssembly = Assembly.GetExecutingAssembly();
            Type entityType = typeof(TEntity);
            // When TEntity derives from another class, the lookup uses that base class instead.
            // For example, a subclass of Order is matched as Order.
            if ( entityType.BaseType != typeof(object) )
                entityType = entityType.BaseType;

            // Picks the first type whose name ends in "Repository" and whose base type's first
            // generic argument has the entity's full name. If none matches, reposType is null and
            // the next line throws NullReferenceException.
            var reposType = thisAssembly.GetTypes().Where(x => x.Name.EndsWith("Repository") && ( x.BaseType.GetGenericArguments()[0] ).FullName == entityType.FullName).FirstOrDefault();
            string conStr = "";
            // The DbContext is the first type in the entity's own assembly that derives directly
            // from DbContext. Its class name serves as both the connection-manager key and the
            // connectionStrings entry name.
            var dbType = reposType.BaseType.GetGenericArguments()[0].Assembly.GetTypes().Where(x => x.BaseType == typeof(System.Data.Entity.DbContext)).FirstOrDefault();
            conStr = dbType.Name;

            // Without the global manager a new, unopened SqlConnection is returned, and the caller
            // owns its opening and disposal.
            if ( DbConnectionManager.IsGlobalConnectionStarted )
                return SqlConnectionManager.GetConnection(conStr);
            else
                return new SqlConnection(ConfigurationManager.ConnectionStrings[conStr].ConnectionString);
        }

        /// <summary>
        /// 获取EntityObject类型的主键属性。
        /// </summary>
        /// <param name="value"></param>
        /// <returns>始终返回null。</returns>
        public static PropertyInfo GetPK( this EntityObject value )
        {
            return null;
        }
    }
}

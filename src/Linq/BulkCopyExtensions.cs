/*
 * Writes in-memory data into SQL Server tables with SqlBulkCopy. Typed sequences go through
 * ToTable(true), and the resulting DataTable's TableName is replaced by the destination name. The
 * overloads differ in where the connection comes from, who closes it and whether a transaction
 * wraps the copy. The temp-table methods run a CREATE TABLE built from the DataTable's columns
 * through ConvertToDataTable.SqlDbTypeConvertor, then copy into that table on the same connection.
 * DbConnectionManager.IsGlobalConnectionStarted decides whether a connection is closed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Reflection;
using System.Data;
using System.Dynamic;
using Branebex.Common.Data;
using System.Data.SqlClient;
using Branebex.Common.Linq.DB;
using System.Configuration;
namespace Branebex.Common.Linq
{
    /// <summary>
    /// Bulk Copy 拓展方法
    /// </summary>
    public static class BulkCopyExtensions
    {
        /// <summary>
        /// 执行所有表插入数据库表的方法
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dataSource"></param>
        /// <param name="dbName">数据库配置节的Name</param>
        /// <param name="tableName">数据库物理表名</param>
        /// <returns></returns>
        public static bool ExecuteBulkCopy<T>(this IEnumerable<T> dataSource, string dbName, string tableName)
            where T : class
        {
            SqlConnection conn;
            // When the global flag is set, the connection comes from SqlConnectionManager by the
            // config name and is left open for its manager. Otherwise a new connection is built
            // from the named connection string and opened here.
            if (DbConnectionManager.IsGlobalConnectionStarted)
            {
                conn = SqlConnectionManager.GetConnection(dbName);
            }
            else
            {
                conn = new SqlConnection(ConfigurationManager.ConnectionStrings[dbName].ConnectionString);
                if (conn.State == ConnectionState.Closed) conn.Open();
            }
            try
            {
                var dt = dataSource.ToTable(true);
                // The new name sets the destination. SqlBulkCopy maps columns by position when no
                // mappings are given, so the DataTable's column order must match the physical
                // table.
                dt.TableName = tableName;
                using (SqlBulkCopy sc = new SqlBulkCopy(conn))
                {
                    // BulkCopyTimeout is in seconds, so the copy has one hour before it fails.
                    sc.BulkCopyTimeout = 3600;
                    sc.DestinationTableName = dt.TableName;
                    sc.WriteToServer(dt);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // A connection opened by this method is closed even when the copy fails; a managed
                // one is left open.
                if (!DbConnectionManager.IsGlobalConnectionStarted)
                {
                    conn.Close();
                }
            }
            return true;
        }
        /// <summary>
        /// 执行所有表插入数据库表的方法,数据库连接采用已经打开的连接
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dataSource"></param>
        /// <param name="db">数据库连接</param>
        /// <param name="tableName">数据库物理表名</param>
        /// <returns></returns>
        public static bool ExecuteBulkCopy<T>(this IEnumerable<T> dataSource, SqlConnection db, string tableName)
            where T : class
        {
            try
            {
                var dt = dataSource.ToTable(true);
                dt.TableName = tableName;
                // The caller's connection is opened if it is closed, and closed in finally unless
                // the global flag is set, so it can come back closed even when it was passed in
                // open.
                if (db.State == ConnectionState.Closed) db.Open();
                using (SqlBulkCopy sc = new SqlBulkCopy(db))
                {
                    sc.BulkCopyTimeout = 3600;
                    sc.DestinationTableName = dt.TableName;
                    sc.WriteToServer(dt);
                }
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (!DbConnectionManager.IsGlobalConnectionStarted)
                {
                    db.Close();
                }
            }
        }

        /// <summary>
        /// 直接指定DataTable进行插入操作
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static bool ExecuteBulkCopy(SqlConnection conn, System.Data.DataTable dt,bool needCommit=true)
        {
            bool result = true;
            if (conn.State == ConnectionState.Closed) conn.Open();
            // Everything runs in a transaction of its own; with needCommit false none is opened,
            // and SqlBulkCopy commits the rows as it writes them.
            SqlTransaction stran = needCommit ? conn.BeginTransaction() : null;
            try
            {
                using (SqlBulkCopy sc = new SqlBulkCopy(conn, SqlBulkCopyOptions.Default, stran))
                {
                    sc.BulkCopyTimeout = 3600;
                    sc.DestinationTableName = dt.TableName;
                    sc.WriteToServer(dt);
                    // Commit follows WriteToServer inside the using block, so a failure during the
                    // write reaches the catch, which rolls back and rethrows; the method either
                    // returns true or throws.
                    if (needCommit) { stran.Commit(); }

                }
            }
            catch (Exception ex)
            {
                result = false;
                stran?.Rollback();
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// The caller owns both the open connection and the transaction. This method neither opens,
        /// commits nor rolls back, so written rows are undone only if the caller rolls back.
        /// </summary>
        public static bool ExecuteBulkCopy(SqlConnection conn, SqlTransaction stran, System.Data.DataTable dt)
        {
            bool result = true;

            try
            {
                using (SqlBulkCopy sc = new SqlBulkCopy(conn, SqlBulkCopyOptions.Default, stran))
                {
                    sc.BulkCopyTimeout = 3600;
                    sc.DestinationTableName = dt.TableName;
                    sc.WriteToServer(dt);
                }
            }
            catch (Exception ex)
            {
                result = false;
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// 把多个DataTable插入数据库
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="blukParams"></param>
        public static void BluckTable(SqlConnection conn, params System.Data.DataTable[] blukParams)
        {
            // All tables share one transaction, and each is written to the table named by its own
            // TableName through the overload above. Any failure rolls back every table, including
            // those already written: with three tables and a failure in the second, no rows
            // remain.
            if (conn.State == ConnectionState.Closed) conn.Open();
            SqlTransaction stran = conn.BeginTransaction();
            try
            {
                using (SqlBulkCopy sc = new SqlBulkCopy(conn, SqlBulkCopyOptions.Default, stran))
                {
                    sc.BulkCopyTimeout = 3600;
                    foreach (var item in blukParams)
                    {
                        ExecuteBulkCopy(conn, stran, item);
                    }
                    stran.Commit();
                }
            }
            catch (Exception ex)
            {
                stran.Rollback();
                throw ex;
            }
        }

        /// <summary>
        /// 大容量数据导入临时表中
        /// 如果singleColumnName 不为空 则代表单列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="conn"></param>
        /// <param name="tempTableName"></param>
        /// <param name="dataSource"></param>
        /// <param name="singleColumnName">为了方便处理仅提供给单列表的name确认</param>
        public static void BulkCopyToTempTable<T>(this SqlConnection conn,string tempTableName
            ,IEnumerable<T> dataSource,string singleColumnName="")
        {
            System.Data.DataTable dt;
            // An empty singleColumnName means a multi-column table from ToTable(true). Otherwise
            // each item becomes the value of one column with that name; for example, an
            // IEnumerable<int?> with "Id" gives one int column Id, with nulls stored as
            // DBNull.Value.
            if (singleColumnName == "")
            {
                //1 根据数据结构 产出一张空表
                dt = dataSource.ToTable(true);
            }
            else
            {
                dt = new System.Data.DataTable("dataResult");
                Type type = typeof(T);
                // DataColumn cannot take a Nullable<> type, so int? becomes int here.
                if (type.FullName.StartsWith("System.Nullable"))
                {
                    type = typeof(T).GetGenericArguments()[0];
                }
                dt.Columns.Add(singleColumnName, type);
                foreach (var item in dataSource)
                {
                    DataRow dr = dt.NewRow();
                    if (item != null)
                    {
                        dr[singleColumnName] = item;
                    }
                    else
                    {
                        dr[singleColumnName] = DBNull.Value;
                    }
                    dt.Rows.Add(dr);
                }
            }
            //2 根据空表的结构 建立数据库临时表
            var s ="create table "+tempTableName+" (";
            //2.1 获取所有的字段和字段类型
            if (singleColumnName != "")
            {
                // The SQL type is looked up with typeof(T) itself, so for int? the converter key
                // is the nullable type while the DataColumn holds int.
                s += "[" + singleColumnName.Replace("]", "]]") + "] " + ConvertToDataTable.SqlDbTypeConvertor[typeof(T)];
            }
            else
            {
                foreach (DataColumn item in dt.Columns)
                {
                    // Closing brackets in names are doubled so each name stays one quoted
                    // identifier, e.g. a]b becomes [a]]b]. Each column is followed by a comma, and
                    // the last one is trimmed below.
                    s += "[" + item.ColumnName.Replace("]", "]]") + "] " + ConvertToDataTable.SqlDbTypeConvertor[item.DataType] + ",";
                }
                s = s.TrimEnd(',');
            }
            //2.2 建立数据库临时表
            s += ")";
            // The connection is opened if needed and not closed afterwards, so the new table stays
            // reachable by later commands on this connection.
            if (conn.State == ConnectionState.Closed ) conn.Open();
            var cmd = conn.CreateCommand();
            cmd.CommandText = s;
            cmd.CommandTimeout = 6000;
            // The table is created before the copy; if a table with that name already exists, this
            // command throws and nothing is copied.
            cmd.ExecuteNonQuery();

            //3 执行BulkCopy
            try
            {
                using (SqlBulkCopy sc = new SqlBulkCopy(conn))
                {
                    sc.BulkCopyTimeout = 3600;
                    sc.DestinationTableName = tempTableName;
                    // Columns map to the new table by position, which lines up because the
                    // statement and the copy both come from the same DataTable.
                    sc.WriteToServer(dt);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 在事务中执行
        /// 大容量数据导入临时表中
        /// 如果singleColumnName 不为空 则代表单列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="conn"></param>
        /// <param name="tran"></param>
        /// <param name="tempTableName"></param>
        /// <param name="dataSource"></param>
        /// <param name="singleColumnName">为了方便处理仅提供给单列表的name确认</param>
        public static void BulkCopyToTempTableWithTransation<T>(this SqlConnection conn, SqlTransaction tran, string tempTableName
            , IEnumerable<T> dataSource, string singleColumnName = "")
        {
            System.Data.DataTable dt;
            // Follows the same steps as BulkCopyToTempTable, except that the create command and
            // the copy join the caller's transaction, so a rollback removes both. The connection
            // must already be open with that transaction begun.
            if (singleColumnName == "")
            {
                //1 根据数据结构 产出一张空表
                dt = dataSource.ToTable(true);
            }
            else
            {
                dt = new System.Data.DataTable("dataResult");
                Type type = typeof(T);
                if (type.FullName.StartsWith("System.Nullable"))
                {
                    type = typeof(T).GetGenericArguments()[0];
                }
                dt.Columns.Add(singleColumnName, type);
                foreach (var item in dataSource)
                {
                    DataRow dr = dt.NewRow();
                    if (item != null)
                    {
                        dr[singleColumnName] = item;
                    }
                    else
                    {
                        dr[singleColumnName] = DBNull.Value;
                    }
                    dt.Rows.Add(dr);
                }
            }
            //2 根据空表的结构 建立数据库临时表
            var s = "create table " + tempTableName + " (";
            //2.1 获取所有的字段和字段类型
            if (singleColumnName != "")
            {
                s += "[" + singleColumnName.Replace("]", "]]") + "] " + ConvertToDataTable.SqlDbTypeConvertor[typeof(T)];
            }
            else
            {
                foreach (DataColumn item in dt.Columns)
                {
                    s += "[" + item.ColumnName.Replace("]", "]]") + "] " + ConvertToDataTable.SqlDbTypeConvertor[item.DataType] + ",";
                }
                s = s.TrimEnd(',');
            }
            //2.2 建立数据库临时表
            s += ")";
            // SqlClient requires a command run on a connection with a pending local transaction to
            // carry that transaction, so it is passed here.
            var cmd = new System.Data.SqlClient.SqlCommand(s, conn,tran);
            cmd.CommandText = s;
            cmd.CommandTimeout = 6000;
            cmd.ExecuteNonQuery();
           
            //3 执行BulkCopy
            try
            {
                // Nothing here commits, so the caller must commit for the table and rows to
                // persist.
                using (SqlBulkCopy sc = new SqlBulkCopy(conn,SqlBulkCopyOptions.Default,tran))
                {
                    sc.BulkCopyTimeout = 3600;
                    sc.DestinationTableName = tempTableName;
                    sc.WriteToServer(dt);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}

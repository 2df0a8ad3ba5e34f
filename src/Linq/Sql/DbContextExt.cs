/*
 * Extension methods over a LINQ to SQL DataContext for filtered reads, inserts, updates and
 * deletes, plus raw SQL queries and bulk inserts on the context's SqlConnection. Methods without a
 * leading underscore call SubmitChanges themselves. The underscore variants only queue changes on
 * the context, so several can be combined and written together by _CommitTran, optionally inside
 * _TranExecute, which runs delegates in one TransactionScope. Predicates are Func delegates, so
 * filtering binds to Enumerable.Where and runs in memory over rows read from the table. Bulk
 * loading takes two steps: GetBulkCopyDataTable yields an empty table shaped like the target, the
 * caller adds rows, and ExecuteBulkCopy writes them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Linq;
using System.Transactions;

namespace Branebex.Common.Linq.Sql
{
    public static class DbcontextExt
    {
        /// <summary>
        /// 插入
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="databasecontext"></param>
        /// <param name="Entity"></param>
        public static void Insert<T>(this DataContext databasecontext,T Entity) where T : class
        {
            // Queues the entity on the context's table; SubmitChanges then writes it together with
            // any other changes already pending on the same context.
            databasecontext.GetTable<T>().InsertOnSubmit(Entity);
            databasecontext.SubmitChanges();
        }

       


        /// <summary>
        /// 修改实体数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="databasecontext"></param>
        /// <param name="aWhere"></param>
        /// <param name="aEntity"></param>
        public static void Update<T>(this System.Data.Linq.DataContext databasecontext, Func<T, bool> aWhere, Action<T> aEntity) where T : class
        {
            // Because aWhere is a Func rather than an Expression, this resolves to
            // Enumerable.Where: the table query carries no filter, every row is read, and aWhere
            // runs in memory. Nothing is read until the foreach.
            IEnumerable<T> lst = databasecontext.GetTable<T>().AsQueryable().Where(aWhere);

            foreach (T ts in lst)
            {
                // The entities come from the context, which tracks what aEntity changes on them;
                // SubmitChanges then sends updates only for the rows that actually changed.
                aEntity(ts);
            }
            databasecontext.SubmitChanges();
        }

        /// <summary>
        /// 修改实体数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="databasecontext"></param>
        /// <param name="aWhere"></param>
        public static void Update<T>(this System.Data.Linq.DataContext databasecontext, Func<T, bool> aWhere) where T : class
        {
        }

        /// <summary>
        /// 删除一条记录
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="databasecontext"></param>
        /// <param name="aWhere">条件</param>
        public static void Delete<T>(this System.Data.Linq.DataContext databasecontext, Func<T, bool> aWhere) where T : class
        {
            // Same in-memory filtering as Update; DeleteAllOnSubmit enumerates the result and
            // marks each match for deletion. With no match, SubmitChanges still writes any other
            // pending changes.
            var lst = databasecontext.GetTable<T>().AsQueryable().Where(aWhere);
            //Table<T>表示这个类代表数据库中的表
            databasecontext.GetTable<T>().DeleteAllOnSubmit<T>(lst);
            databasecontext.SubmitChanges();
        }
        /// <summary>
        /// 查询
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="databasecontext"></param>
        /// <param name="aWhere"></param>
        /// <returns></returns>
        public static List<T> Get<T>(this System.Data.Linq.DataContext databasecontext, Func<T, bool> aWhere) where T : class
        {
            // ToList reads the table and applies aWhere immediately; the returned entities remain
            // tracked by this context.
            return databasecontext.GetTable<T>().AsQueryable().Where(aWhere).ToList();
        }






        /// <summary>
        /// 插入,不提交事务
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="databasecontext"></param>
        /// <param name="Entity"></param>
        public static void _Insert<T>(this DataContext databasecontext, T Entity) where T : class
        {
            // Nothing reaches the database until _CommitTran or another SubmitChanges runs on this
            // same context.
            databasecontext.GetTable<T>().InsertOnSubmit(Entity);
        }

        /// <summary>
        /// 修改实体数据,不提交事务
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="databasecontext"></param>
        /// <param name="aWhere"></param>
        /// <param name="aEntity"></param>
        public static void _Update<T>(this System.Data.Linq.DataContext databasecontext, Func<T, bool> aWhere, Action<T> aEntity) where T : class
        {
            IEnumerable<T> lst = databasecontext.GetTable<T>().AsQueryable().Where(aWhere);
           

            // Changes made by aEntity stay pending in the context until the context is submitted.
            foreach (T ts in lst)
            {
                aEntity(ts);
            }
        }

        /// <summary>
        /// 修改实体数据,不提交事务
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="databasecontext"></param>
        /// <param name="aWhere"></param>
        public static void _Update<T>(this System.Data.Linq.DataContext databasecontext, Func<T, bool> aWhere) where T : class
        {
        }

        /// <summary>
        /// 删除一条记录,不提交事务
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="databasecontext"></param>
        /// <param name="aWhere">条件</param>
        public static void _Delete<T>(this System.Data.Linq.DataContext databasecontext, Func<T, bool> aWhere) where T : class
        {
            // Only marks the matches for deletion; the rows are removed when the context is
            // submitted.
            var lst = databasecontext.GetTable<T>().AsQueryable().Where(aWhere);
            //Table<T>表示这个类代表数据库中的表
            databasecontext.GetTable<T>().DeleteAllOnSubmit<T>(lst);
        }

        /// <summary>
        /// 提交事务
        /// </summary>
        /// <param name="databasecontext"></param>
        public static void _CommitTran(this System.Data.Linq.DataContext databasecontext)
        {
            // Writes every pending insert, update and delete on this context in one SubmitChanges
            // call.
            databasecontext.SubmitChanges();
        }


        /// <summary>
        /// 执行一个事务
        /// </summary>
        /// <param name="actions"></param>
        public static void _TranExecute(params Action[] actions)
        {
            // Defaults to ReadCommitted isolation and a 60-second timeout.
            _TranExecute(System.Transactions.IsolationLevel.ReadCommitted, 60, actions);
        }

        /// <summary>
        /// 执行一个事务
        /// </summary>
        /// <param name="actions"></param>
        public static void _TranExecute(int timeOut, params Action[] actions)
        {
            // timeOut is in seconds, as in the four-argument overload it forwards to.
            _TranExecute(System.Transactions.IsolationLevel.ReadCommitted, timeOut, actions);
        }

        /// <summary>
        /// 执行一个事务
        /// </summary>
        /// <param name="actions"></param>
        public static void _TranExecute(System.Transactions.IsolationLevel level, params Action[] actions)
        {
            _TranExecute(level, 60, actions);
        }

        /// <summary>
        /// 执行一个事务
        /// </summary>
        /// <param name="actions"></param>
        public static void _TranExecute(System.Transactions.IsolationLevel level,int timeOut, params Action[] actions)
        {
            // For null or empty actions, no transaction scope is created at all.
            if (actions == null || actions.Length == 0)
            {
                return;
            }
            TransactionOptions transOption = new TransactionOptions();
            transOption.IsolationLevel = level;
            // timeOut counts seconds: 90 becomes a TimeSpan of 00:01:30.
            transOption.Timeout = new TimeSpan(0, 0, timeOut);
            // Required joins an ambient transaction if one exists and otherwise starts one;
            // connections opened by the actions enlist in it.
            using (TransactionScope ent = new TransactionScope(TransactionScopeOption.Required, transOption))
            {
                // Runs the actions in array order. If one throws, the later ones are skipped,
                // Complete is not reached, and disposing the scope rolls the work back.
                Array.ForEach(actions, a => a());
               
                // Marks the scope as done. The commit happens on dispose, and when this scope
                // joined an outer one, only if that outer scope also completes.
                ent.Complete();
            }
        }

        /// <summary>
        /// 执行sql,赋默认sql的参数
        /// </summary>
        /// <param name="databasecontext"></param>
        /// <param name="comType"></param>
        /// <param name="sql"></param>
        /// <param name="dicobjs"></param>
        /// <returns></returns>
        public static DataSet ExecuteQuerySqlDS(this System.Data.Linq.DataContext databasecontext,CommandType comType, string sql, Dictionary<string, object> dicobjs)
        {
            SqlCommand sqlCommand = new SqlCommand();

            sqlCommand.CommandText = sql;
            // Reuses the context's connection; the as cast yields null when that connection is not
            // a SqlConnection.
            sqlCommand.Connection = databasecontext.Connection as SqlConnection;
            sqlCommand.CommandType = comType;
            sqlCommand.CommandTimeout = databasecontext.CommandTimeout;

            // Each entry becomes one parameter named by its key. A null dictionary throws here,
            // which is why the overloads without parameters pass an empty one.
            foreach (var item in dicobjs)
            {
                SqlParameter sqlParameter = new SqlParameter();
                sqlParameter.ParameterName = item.Key;
                sqlParameter.Value = item.Value;
                sqlCommand.Parameters.Add(sqlParameter);
            }

            SqlDataAdapter sda = new SqlDataAdapter(sqlCommand);

            DataSet ds = new DataSet("root");

            // Fill opens the connection if it is closed and closes it again afterwards. Each
            // result set becomes a table named Table, Table1 and so on inside the DataSet "root".
            sda.Fill(ds);

            return ds;
        }

       /// <summary>
       /// 执行sql
       /// </summary>
       /// <param name="databasecontext"></param>
       /// <param name="comType"></param>
       /// <param name="sql"></param>
       /// <returns></returns>
        public static DataSet ExecuteQuerySqlDS(this System.Data.Linq.DataContext databasecontext, CommandType comType, string sql)
        {
            Dictionary<string, object> dics = new Dictionary<string, object>();

            return ExecuteQuerySqlDS(databasecontext, comType, sql, dics);
        }

        /// <summary>
        /// 执行sql,默认CommandType=CommandType.Text
        /// </summary>
        /// <param name="databasecontext"></param>
        /// <param name="sql"></param>
        /// <param name="dics"></param>
        /// <returns></returns>
        public static DataSet ExecuteQuerySqlDS(this System.Data.Linq.DataContext databasecontext,string sql, Dictionary<string, object> dics)
        {
            return ExecuteQuerySqlDS(databasecontext, CommandType.Text, sql, dics);
        }

        /// <summary>
        /// 执行sql,默认CommandType=CommandType.Text
        /// </summary>
        /// <param name="databasecontext"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static DataSet ExecuteQuerySqlDS(this System.Data.Linq.DataContext databasecontext, string sql)
        {
            Dictionary<string, object> dics = new Dictionary<string, object>();

            return ExecuteQuerySqlDS(databasecontext, CommandType.Text, sql, dics);
        }

        /// <summary>
        /// BulkCopy 第一步获取源DataTable
        /// </summary>
        /// <param name="databasecontext"></param>
        /// <param name="TableName"></param>
        /// <returns></returns>
        public static DataTable GetBulkCopyDataTable(this System.Data.Linq.DataContext databasecontext, string TableName)
        {
            // Brackets are stripped from the DataTable name, so "[dbo].[Orders]" becomes
            // "dbo.Orders"; ExecuteBulkCopy later uses this name as the destination table.
            DataTable dt = new DataTable(TableName.Replace("[", "").Replace("]", ""));

            // The always-false condition returns no rows, so Fill creates only the table's
            // columns.
            string sql = string.Format(@"select * from {0} where 1=2", TableName);

            SqlCommand sqlCommand = new SqlCommand();

            sqlCommand.CommandText = sql;
            sqlCommand.Connection = databasecontext.Connection as SqlConnection;
            sqlCommand.CommandType = CommandType.Text;
            sqlCommand.CommandTimeout = databasecontext.CommandTimeout;

            SqlDataAdapter sda = new SqlDataAdapter(sqlCommand);

            sda.Fill(dt);

            return dt;
        }

        /// <summary>
        /// 第二步执行BulkCopy
        /// </summary>
        /// <param name="databasecontext"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static bool ExecuteBulkCopy(this System.Data.Linq.DataContext databasecontext, DataTable dt)
        {
            bool isSuc = true;

            SqlConnection connection = databasecontext.Connection as SqlConnection;

            // Only a closed connection is opened; one that is already open is used as it is.
            if (connection.State == ConnectionState.Closed)
            {
                connection.Open();
            }

            SqlTransaction sqlTran = connection.BeginTransaction();

            try
            {
                // Rows are written inside sqlTran, so a failure partway through leaves nothing
                // committed.
                using (SqlBulkCopy bulkCopy
                    = new SqlBulkCopy(connection, SqlBulkCopyOptions.Default, sqlTran))
                {
                    bulkCopy.DestinationTableName = dt.TableName;
                    bulkCopy.WriteToServer(dt);
                    sqlTran.Commit();

                    // Closes the connection after the commit, even if it was already open before
                    // this call.
                    if (connection.State == ConnectionState.Open) connection.Close();
                }
            }
            catch (Exception)
            {
                // Any exception, including one raised by Commit, is caught here; after the
                // rollback it shows only as the false result.
                isSuc = false;

                sqlTran.Rollback();

                if (connection.State == ConnectionState.Open) connection.Close();
            }
            return isSuc;
        }
    }
}

/*
 * Keeps named database connections and a "global connection started" flag in the current ASP.NET
 * session when one exists, and otherwise in the process-wide static ConnectionCache. Every member
 * of DbConnectionManager tests HttpContext.Current and its Session the same way. A connection is
 * therefore found again only when it is stored and read in the same kind of context.
 * SqlConnectionManager.InitConnections closes old connections, opens one SqlConnection per
 * configured connection string, stores each under its name and sets the flag; its GetConnection
 * returns null until that flag is true.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Web;
using System.Data.SqlClient;

namespace Branebex.Common.Linq.DB
{
    /// <summary>
    /// 非 ASP 环境下存放的全局数据库连接实体
    /// </summary>
    internal static class ConnectionCache
    {
        /// <summary>
        /// Starts with the flag false and an empty dictionary, so lookups made outside a session
        /// before any AddConnection find nothing.
        /// </summary>
        static ConnectionCache()
        {
            IsGlobalConnectionStarted = false;
            ConnectionContexts = new Dictionary<string, System.Data.Common.DbConnection>();
        }

        public static bool IsGlobalConnectionStarted { get; set; }
        /// <summary>
        /// Filled by InitConnections with keys equal to connection-string names and shared by every
        /// caller in the process that has no session; ClearConnection replaces the dictionary
        /// rather than emptying it.
        /// </summary>
        public static Dictionary<string, System.Data.Common.DbConnection> ConnectionContexts { get; set; }
    }

    public abstract class DbConnectionManager
    {
        public static bool IsGlobalConnectionStarted
        {
            get
            {
                if (HttpContext.Current != null && HttpContext.Current.Session != null)
                {
                    // The session slot is missing until it is first set, so null reads as false.
                    return (bool)(HttpContext.Current.Session["IsGlobalConnectionStarted"] ?? false);
                }
                else
                {
                    return ConnectionCache.IsGlobalConnectionStarted;
                }
            }
            set
            {
                // Like the getter, a request without session state falls back to the cache.
                if (HttpContext.Current != null && HttpContext.Current.Session != null)
                {
                    HttpContext.Current.Session["IsGlobalConnectionStarted"] = value;
                }
                else
                {
                    ConnectionCache.IsGlobalConnectionStarted = value;
                }
            }
        }

        public static void AddConnection(string contextKey, DbConnection db)
        {
            if (HttpContext.Current != null && HttpContext.Current.Session != null)
            {
                // Stored per session, so each user session holds its own connection objects under
                // the same key names.
                HttpContext.Current.Session[contextKey] = db;
            }
            else
            {
                // Outside a session, a name added again replaces the earlier connection.
                ConnectionCache.ConnectionContexts[contextKey] = db;
            }
        }

        public static void CloseConnections()
        {
            if (HttpContext.Current != null && HttpContext.Current.Session != null)
            {
                // Only keys that match a configured connection-string name are visited, so a
                // connection added under any other key is left open here.
                foreach (ConnectionStringSettings connection in ConfigurationManager.ConnectionStrings)
                {
                    DbConnection conn = (DbConnection)HttpContext.Current.Session[connection.Name];
                    if (conn != null && conn.State != System.Data.ConnectionState.Closed)
                    {
                        conn.Close();
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<string, DbConnection> conn in ConnectionCache.ConnectionContexts)
                {
                    // Closes but keeps every cached entry; ClearConnection is what drops them.
                    if (conn.Value.State != System.Data.ConnectionState.Closed)
                    {
                        conn.Value.Close();
                    }
                }
            }
        }

        public static void ClearConnection()
        {
            if (HttpContext.Current != null && HttpContext.Current.Session != null)
            {
                foreach (ConnectionStringSettings connection in ConfigurationManager.ConnectionStrings)
                {
                    // References are dropped without closing; call CloseConnections first if the
                    // connections are still open.
                    HttpContext.Current.Session[connection.Name] = null;
                }
            }
            else
            {
                ConnectionCache.ConnectionContexts = new System.Collections.Generic.Dictionary<string, DbConnection>();
            }

            // Goes through the property, so the flag is reset in whichever store the current
            // context uses.
            IsGlobalConnectionStarted = false;
        }

        internal static DbConnection GetConnection(string contextKey)
        {
            if (HttpContext.Current != null && HttpContext.Current.Session != null)
            {
                // Returns null for an unknown key, whereas the dictionary branch below throws
                // KeyNotFoundException.
                return (DbConnection)HttpContext.Current.Session[contextKey];
            }
            else
            {
                return ConnectionCache.ConnectionContexts[contextKey];
            }
        }
    }

    public class SqlConnectionManager : DbConnectionManager
    {
        public static void InitConnections()
        {
            // Closes whatever an earlier call stored, before new connections replace those entries
            // under the same names.
            CloseConnections();

            ConnectionStringsSection connectionStrings =
                (ConnectionStringsSection)ConfigurationManager.GetSection("connectionStrings");

            foreach (ConnectionStringSettings connection in connectionStrings.ConnectionStrings)
            {
                SqlConnection conn = new SqlConnection(connection.ConnectionString);
                try
                {
                    // If Open throws, the exception is discarded and the unopened connection is
                    // still stored, so a caller may later receive a closed connection.
                    conn.Open();
                }
                catch
                {
                }
                AddConnection(connection.Name, conn);
            }

            IsGlobalConnectionStarted = true;
        }

        public static new SqlConnection GetConnection(string contextKey)
        {
            // Until InitConnections has run for the current store, null is returned and stored
            // entries are not read.
            if (IsGlobalConnectionStarted)
            {
                // The cast throws InvalidCastException if AddConnection stored something other
                // than a SqlConnection under this key.
                return (SqlConnection)DbConnectionManager.GetConnection(contextKey);
            }
            else
            {
                return null;
            }
        }
    }
}

/*
 * Builds an Entity Framework model for a small order schema and checks the library's query
 * extensions and SqlConnectionManager without opening a connection. ShopConfiguration fixes the
 * provider manifest token and turns off the database initializer. Those are the two steps that
 * would otherwise make EF contact the server when the context is first used. ShopContext takes its
 * connection string from the config entry named Shop.
 */
using System;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using Branebex.Common.Linq.DB;
using Branebex.Common.Linq.Entity;
using Xunit;

namespace Branebex.Common.Tests
{
    // SQL Server does not run here: these tests cover what the SQL Server code does before it
    // reaches a server (query building, connection lookup and caching).
    public class SqlServerTests
    {
        public class Customer
        {
            public int Id { get; set; }
            public string Name { get; set; }
        }

        public class Order
        {
            public int Id { get; set; }
            public decimal Total { get; set; }
            public int CustomerId { get; set; }
            public virtual Customer Customer { get; set; }
        }

        /// <summary>
        /// BigOrder derives from Order, so EF maps both to one table with a Discriminator column,
        /// which the OfType query shows.
        /// </summary>
        public class BigOrder : Order
        {
            public string Approver { get; set; }
        }

        private class FixedTokenResolver : IManifestTokenResolver
        {
            public string ResolveManifestToken(System.Data.Common.DbConnection connection)
            {
                // Answering "2008" for every connection spares EF from opening one to ask the
                // server's version.
                return "2008";
            }
        }

        public class ShopConfiguration : DbConfiguration
        {
            public ShopConfiguration()
            {
                SetManifestTokenResolver(new FixedTokenResolver());
                // A null initializer stops EF from checking or creating the database on first use.
                SetDatabaseInitializer<ShopContext>(null);
            }
        }

        [DbConfigurationType(typeof(ShopConfiguration))]
        public class ShopContext : DbContext
        {
            public ShopContext() : base("name=Shop")
            {
            }

            public DbSet<Order> Orders { get; set; }
        }

        [Fact]
        public void EntityQueriesBuildWithoutAServer()
        {
            using (var db = new ShopContext())
            {
                // Because min is a captured local, EF sends it as a query parameter rather than a
                // literal. GetParamters returns that single parameter, and the SQL text names it.
                decimal min = 10;
                var query = db.Orders.Where(o => o.Total > min);
                var parameters = query.GetParamters();
                var sql = query.ToString();
                Assert.Equal(10m, parameters.Single().Value);
                Assert.Contains("@" + parameters.Single().Name, sql);
                // An unfiltered set has no parameters.
                Assert.Empty(db.Orders.GetParamters());

                // GetConnection hands back a SqlConnection that is not opened.
                var connection = db.Orders.GetConnection();
                Assert.IsType<SqlConnection>(connection);
                Assert.Equal(ConnectionState.Closed, connection.State);
                // Both the query and the context report the key "Shop" taken from "name=Shop".
                Assert.Equal("Shop", query.GetConnectionKey());
                Assert.Equal("Shop", db.GetDbConnectionKey());

                // The cast selects the Include overload that takes an IDbSet; a navigation include
                // shows up as a JOIN.
                Assert.Contains("JOIN", ((IDbSet<Order>)db.Orders).Include(o => o.Customer).ToString());
                Assert.Contains("Discriminator", db.Orders.OfType<Order, BigOrder>().ToString());
                Assert.Contains("NEWID()", db.Orders.OrderByNewId().ToString());
                // Called outside a query, NewId gives a different value each time.
                Assert.NotEqual(SqlFunctionEx.NewId(), SqlFunctionEx.NewId());
            }
        }

        [Fact]
        public void ConnectionsAreCachedPerProcessOutsideARequest()
        {
            // Nothing is cached before InitConnections, so the lookup returns null.
            Assert.Null(SqlConnectionManager.GetConnection("Shop"));
            SqlConnectionManager.InitConnections();
            try
            {
                Assert.True(DbConnectionManager.IsGlobalConnectionStarted);
                var connection = SqlConnectionManager.GetConnection("Shop");
                Assert.Contains("Initial Catalog=Shop", connection.ConnectionString);
                // Repeated lookups return the cached object, while a second InitConnections
                // replaces it with a new one.
                Assert.Same(connection, SqlConnectionManager.GetConnection("Shop"));
                SqlConnectionManager.InitConnections();
                Assert.NotSame(connection, SqlConnectionManager.GetConnection("Shop"));
                SqlConnectionManager.CloseConnections();
                Assert.Equal(ConnectionState.Closed, connection.State);
            }
            finally
            {
                // ClearConnection runs even on failure so cached connections do not reach other
                // tests. Afterwards the global flag is false and lookups return null again.
                SqlConnectionManager.ClearConnection();
            }
            Assert.False(DbConnectionManager.IsGlobalConnectionStarted);
            Assert.Null(SqlConnectionManager.GetConnection("Shop"));
        }
    }
}

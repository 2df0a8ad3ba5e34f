/*
 * Runs the dynamic query helpers over three fixed orders through AsQueryable, so each call builds
 * an expression tree that LINQ to Objects compiles. Ids filters by property path, operator text
 * and value and returns the matching ids in list order, and most assertions compare against it.
 * Further tests cover predicate composition, IN filters, ordering by name, paging, mapping to a
 * flattened view and conversion to a DataTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Branebex.Common.Linq;
using Branebex.Common.Linq.Entity;
using Xunit;

namespace Branebex.Common.Tests
{
    public class LinqTests
    {
        public class Customer
        {
            public string Name { get; set; }
            public Address Address { get; set; }
        }

        public class Address
        {
            public string City { get; set; }
        }

        public class Order
        {
            public int Id { get; set; }
            public string Code { get; set; }
            public decimal Total { get; set; }
            public int? Count { get; set; }
            public DateTime Created { get; set; }
            public DateTime? Shipped { get; set; }
            public Customer Customer { get; set; }
            public List<string> Tags { get; set; }
            public List<Line> Lines { get; set; }
        }

        public class Line
        {
            public int Qty { get; set; }
        }

        public class OrderView
        {
            public int Id { get; set; }
            public string Code { get; set; }
            public string CustomerName { get; set; }
            public string Missing { get; set; }
            public int Count { get; set; }
        }

        /// <summary>
        /// Order 2 has a null Count and is the only one shipped, order 3 has no tags or lines, and
        /// orders 1 and 3 fall on 1 May at different times.
        /// </summary>
        private static readonly List<Order> Orders = new List<Order>
        {
            new Order { Id = 1, Code = "AB1", Total = 10, Count = 1, Created = new DateTime(2024, 5, 1, 9, 30, 0), Customer = new Customer { Name = "Ann", Address = new Address { City = "Rome" } }, Tags = new List<string> { "x" }, Lines = new List<Line> { new Line { Qty = 5 } } },
            new Order { Id = 2, Code = "BC2", Total = 20, Count = null, Created = new DateTime(2024, 5, 2), Shipped = new DateTime(2024, 5, 3), Customer = new Customer { Name = "Bob", Address = new Address { City = "Oslo" } }, Tags = new List<string> { "y" }, Lines = new List<Line> { new Line { Qty = 1 } } },
            new Order { Id = 3, Code = "CA3", Total = 30, Count = 3, Created = new DateTime(2024, 5, 1, 23, 0, 0), Customer = new Customer { Name = "Cat", Address = new Address { City = "Rome" } }, Tags = new List<string>(), Lines = new List<Line>() }
        };

        private static int[] Ids(string property, string op, object value)
        {
            return Orders.AsQueryable().DynamicWhere(property, op, value).Select(o => o.Id).ToArray();
        }

        [Fact]
        public void ExpressionBuilderCombines()
        {
            Expression<Func<Order, bool>> big = o => o.Total > 15;
            Expression<Func<Order, bool>> rome = o => o.Customer.Address.City == "Rome";
            // Total > 15 and Rome holds only for order 3 (30, Rome); Or admits 1 (Rome), 2 (20)
            // and 3.
            Assert.Equal(new[] { 3 }, Orders.AsQueryable().Where(big.And(rome)).Select(o => o.Id).ToArray());
            Assert.Equal(new[] { 1, 2, 3 }, Orders.AsQueryable().Where(big.Or(rome)).Select(o => o.Id).ToArray());
            // ExclusiveOr keeps orders where just one side holds, 1 and 2; order 3 meets both and
            // drops out.
            Assert.Equal(new[] { 1, 2 }, Orders.AsQueryable().Where(big.Compose(rome, Expression.ExclusiveOr)).Select(o => o.Id).ToArray());
        }

        [Fact]
        public void DynamicExpressionHandlesEveryOperator()
        {
            // String values are converted to the property type, so "20" compares as decimal 20;
            // "<>" and "!=" mean the same.
            Assert.Equal(new[] { 2 }, Ids("Total", "=", "20"));
            Assert.Equal(new[] { 3 }, Ids("Total", ">", 20m));
            Assert.Equal(new[] { 1 }, Ids("Total", "<", "20"));
            Assert.Equal(new[] { 2, 3 }, Ids("Total", ">=", "20"));
            Assert.Equal(new[] { 1, 2 }, Ids("Total", "<=", "20"));
            Assert.Equal(new[] { 1, 3 }, Ids("Total", "<>", "20"));
            Assert.Equal(new[] { 1, 3 }, Ids("Total", "!=", "20"));
            // Strings compare in order: "BC2" and "CA3" are greater than "AB1".
            Assert.Equal(new[] { 2, 3 }, Ids("Code", ">", "AB1"));
            Assert.Equal(new[] { 1 }, Ids("Code", "<", "BC2"));
            Assert.Equal(new[] { 2, 3 }, Ids("Code", ">=", "BC2"));
            Assert.Equal(new[] { 1, 2 }, Ids("Code", "<=", "BC2"));
            // 左, 中 and 右 match codes that start with, contain and end with the value, e.g. 中 "A"
            // hits AB1 and CA3; a null value for 中 filters nothing out.
            Assert.Equal(new[] { 1 }, Ids("Code", "左", "A"));
            Assert.Equal(new[] { 1, 3 }, Ids("Code", "中", "A"));
            Assert.Equal(new[] { 3 }, Ids("Code", "右", "3"));
            Assert.Equal(new[] { 1, 2, 3 }, Ids("Code", "中", null));
            // Count is int?, so = 3 matches order 3 and = null matches only order 2.
            Assert.Equal(new[] { 3 }, Ids("Count", "=", 3));
            Assert.Equal(new[] { 2 }, Ids("Count", "=", null));
            // Text operators on a decimal and an unknown operator both throw exactly Exception.
            Assert.Throws<Exception>(() => Ids("Total", "左", "1"));
            Assert.Throws<Exception>(() => Ids("Total", "like", "1"));
        }

        [Fact]
        public void DynamicExpressionMatchesDaysPathsAndCollections()
        {
            // A date without a time matches the whole day, so orders 1 (9:30) and 3 (23:00) both
            // hit; adding a time matches that moment only.
            Assert.Equal(new[] { 1, 3 }, Ids("Created", "=", "2024-05-01"));
            Assert.Equal(new[] { 1 }, Ids("Created", "=", "2024-05-01 09:30:00"));
            Assert.Equal(new[] { 2 }, Ids("Shipped", "=", "2024-05-03"));
            // Dotted paths walk nested objects; a path through a collection matches when any item
            // fits, so only order 1 has a line with Qty above 2, and Tags = "y" means the list
            // contains "y".
            Assert.Equal(new[] { 1, 3 }, Ids("Customer.Address.City", "=", "Rome"));
            Assert.Equal(new[] { 2 }, Ids("Customer.Name", "左", "B"));
            Assert.Equal(new[] { 1 }, Ids("Lines.Qty", ">", "2"));
            Assert.Equal(new[] { 2 }, Ids("Tags", "=", "y"));
        }

        [Fact]
        public void InWhereOrderingPagingAndProjection()
        {
            var query = Orders.AsQueryable();
            // Ids not present (5, 4) are simply absent, and both a List and an array work.
            Assert.Equal(new[] { 1, 3 }, query.DynamicInWhere("Id", new List<int> { 1, 3, 5 }).Select(o => o.Id).ToArray());
            Assert.Equal(new[] { 2 }, query.DynamicInWhere("Id", new[] { 2, 4 }).Select(o => o.Id).ToArray());
            // false sorts descending, true ascending, and an unknown property throws
            // ArgumentException.
            Assert.Equal(new[] { 3, 2, 1 }, query.OrderBy("Total", false).Select(o => o.Id).ToArray());
            Assert.Equal(new[] { 1, 2, 3 }, query.OrderBy("Code", true).Select(o => o.Id).ToArray());
            Assert.Throws<ArgumentException>(() => query.OrderBy("Nope", true));

            // Pages are 1-based: page 2 of size 2 skips two and keeps order 3, while Total counts
            // all three; a null page returns every item.
            var page = query.ToPageList(2, 2);
            Assert.Equal(3, page.Total);
            Assert.Equal(new[] { 3 }, page.Items.Select(o => o.Id).ToArray());
            Assert.Equal(3, query.ToPageList(null, 2).Items.Count());

            // Same-named properties are copied and CustomerName is filled from Customer.Name;
            // Missing has no source and stays null, and Count stays 0 on order 1's view although
            // order 1 has Count 1, so the int? source isn't copied to the int target.
            var views = query.Map().To<OrderView>().ToList();
            Assert.Equal("BC2", views[1].Code);
            Assert.Equal("Bob", views[1].CustomerName);
            Assert.Null(views[1].Missing);
            Assert.Equal(0, views[0].Count);
        }

        [Fact]
        public void ToDataTableTakesNullableProperties()
        {
            // Nullable columns get the underlying type and nulls become DBNull.
            var table = Orders.Select(o => new { o.Id, o.Count, o.Shipped }).ToList().ToDataTable();
            Assert.Equal(typeof(int), table.Columns["Count"].DataType);
            Assert.Equal(typeof(DateTime), table.Columns["Shipped"].DataType);
            Assert.Equal(DBNull.Value, table.Rows[1]["Count"]);
            Assert.Equal(new DateTime(2024, 5, 3), table.Rows[1]["Shipped"]);
            // An empty list yields no columns, even though Order has properties.
            Assert.Empty(new List<Order>().ToDataTable().Columns);
        }
    }
}

/*
 * Checks the helpers that turn collections into tables and related output: joining and splitting
 * lists, flattening objects, expandos, derived items and interfaces into DataTable columns, XML
 * and paged results, and small DataRow, row-collection and DataSet helpers. Each test builds its
 * own data, so no test depends on another or on the order they run in.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using Branebex.Common.Data;
using Branebex.Common.Linq;
using Branebex.Common.Utility;
using Xunit;

namespace Branebex.Common.Tests
{
    public class TableTests
    {
        public class Person
        {
            public string Name { get; set; }
            public int? Age { get; set; }
            public Team Team { get; set; }
        }

        public interface INamed
        {
            string Name { get; }
        }

        public class Player : Person
        {
            public int Number { get; set; }
        }

        public class Member
        {
            public Team Team { get; set; }
            public string Name { get; set; }
        }

        public class Team : INamed
        {
            public string Title { get; set; }
            public string Name { get; set; }
        }

        private static List<Person> People()
        {
            // Yields p1 to p5, each with Age equal to its index except p2, whose Age is null, and
            // each with its own team t1/n1 to t5/n5. Rows 1 and 2 of a table built from this list
            // are therefore p2 and p3.
            return Enumerable.Range(1, 5).Select(i => new Person { Name = "p" + i, Age = i == 2 ? (int?)null : i, Team = new Team { Title = "t" + i, Name = "n" + i } }).ToList();
        }

        [Fact]
        public void JoinAndSplit()
        {
            Assert.Equal("1,2,3", new List<int> { 1, 2, 3 }.Join());
            Assert.Equal("", new List<int>().Join());
            Assert.Equal(new List<int> { 1, 2, 3 }, "1;2;3".Split<int>(';'));
            Assert.Empty("".Split<int>(','));
        }

        [Fact]
        public void ToTableFlattensNestedObjectsAndExpandos()
        {
            var table = People().ToTable();
            // The nested Team adds only a Title column, because its Name clashes with Person.Name.
            // Row 2 still reads p3, so the outer value keeps that column.
            Assert.Equal(new[] { "Name", "Age", "Title" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());
            // An int? property becomes an int column, and p2's null Age is stored as DBNull.
            Assert.Equal(typeof(int), table.Columns["Age"].DataType);
            Assert.Equal(DBNull.Value, table.Rows[1]["Age"]);
            Assert.Equal("t3", table.Rows[2]["Title"]);
            Assert.Equal("p3", table.Rows[2]["Name"]);

            dynamic a = new ExpandoObject();
            a.X = 1; a.Y = "y";
            var expandos = new List<ExpandoObject> { a }.ToTable();
            Assert.Equal("y", expandos.Rows[0]["Y"]);
        }

        [Fact]
        public void ToTableTakesMissingNestedObjectsDerivedItemsInterfacesAndNewKeys()
        {
            var people = People();
            people[0].Team = null;
            people.Add(new Player { Name = "p6", Number = 9, Team = new Team { Title = "t6", Name = "n6" } });
            var table = people.ToTable();
            // A null nested object leaves its flattened columns as DBNull instead of failing.
            Assert.Equal(DBNull.Value, table.Rows[0]["Title"]);
            Assert.Equal("p6", table.Rows[5]["Name"]);
            // Columns follow the list's element type, so the Player-only Number is dropped while
            // the Player row is still added.
            Assert.False(table.Columns.Contains("Number"));

            // Member declares Team before Name, yet the row holds the member's own name, so the
            // outer property wins whatever the declaration order.
            Assert.Equal("member", new List<Member> { new Member { Team = new Team { Title = "t", Name = "team" }, Name = "member" } }.ToTable().Rows[0]["Name"]);
            Assert.Equal("n", new List<INamed> { new Team { Title = "t", Name = "n" } }.ToTable().Rows[0]["Name"]);

            dynamic a = new ExpandoObject();
            a.X = 1;
            dynamic b = new ExpandoObject();
            b.X = 2; b.Z = "z";
            // Z exists only on the second expando, so columns are gathered from every item, not
            // just the first.
            Assert.Equal("z", new List<ExpandoObject> { a, b }.ToTable().Rows[1]["Z"]);
        }

        [Fact]
        public void XmlAndPaging()
        {
            var xml = People().ToXml();
            Assert.Equal(5, xml.Elements("dataResult").Count());
            // ToPageXml(2, 2) gives the third and fourth items, so its first argument is a page
            // number counted from 1. AllCount still reports all five items.
            var page = People().ToPageXml(2, 2);
            Assert.Equal(new[] { "p3", "p4" }, page.Element("Data").Elements("dataResult").Select(e => e.Element("Name").Value).ToArray());
            Assert.Equal("5", page.Element("AllCount").Value);
            Assert.Equal(new[] { "p1", "p2" }, People().Paging(0, 2).Select(p => p.Name).ToArray());

            // Here (2, 2) starts at the fifth item, t5, so this method counts its first argument
            // from 0, unlike ToPageXml. The second table carries the total in a count column.
            var ds = People().ToSXTEx_PagingDataSet(2, 2);
            Assert.Equal("t5", ds.Tables[0].Rows[0]["Title"]);
            Assert.Equal(5, ds.Tables[1].Rows[0]["count"]);
            Assert.Equal("root", ds.ToXml().Name.LocalName);
        }

        [Fact]
        public void RowAndCollectionHelpers()
        {
            var table = new DataTable();
            table.Columns.Add("A");
            table.Columns.Add("B");
            table.Rows.Add(" x ", "1");
            table.Rows.Add(DBNull.Value, " ");
            // GetValue trims the cell text and turns DBNull into an empty string. For a null row
            // it returns an empty string instead of throwing.
            Assert.Equal("x", table.Rows[0].GetValue("A"));
            Assert.Equal("1", table.Rows[0].GetValue(1));
            Assert.Equal("", table.Rows[1].GetValue("A"));
            Assert.Equal("", ((DataRow)null).GetValue(0));

            var ds = new DataSet();
            ds.Tables.Add(table);
            // The second row holds only DBNull and a blank, and it is the row that gets removed.
            // The table itself stays in the set, as the AsEnumerable check below shows.
            ds.Tables.RemoveAllEmpty();
            Assert.Single(table.Rows);
            var copy = table.Clone();
            copy.Rows.AddRange(new[] { copy.NewRow(), copy.NewRow() });
            Assert.Equal(2, copy.Rows.Count);
            // ToList snapshots the rows first, so the removal does not walk the collection it is
            // changing.
            copy.Rows.RemoveRange(copy.Rows.Cast<DataRow>().ToList());
            Assert.Empty(copy.Rows);
            Assert.Equal(new[] { table }, ds.AsEnumerable().ToArray());
            Assert.Throws<ArgumentNullException>(() => ((DataSet)null).AsEnumerable().ToList());
        }
    }
}

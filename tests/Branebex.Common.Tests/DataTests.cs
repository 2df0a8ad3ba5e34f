/*
 * Checks that ToTable turns objects into a DataTable whose columns can be matched to SQL type
 * names through SqlDbTypeConvertor. Properties become columns in declaration order, and the same
 * dictionary is also checked directly for nullable and reference types.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Branebex.Common.Data;
using Xunit;

namespace Branebex.Common.Tests
{
    public class DataTests
    {
        public class Row
        {
            public int Id { get; set; }
            public int? Count { get; set; }
            public DateTime? When { get; set; }
            public string Name { get; set; }
            public List<string> Tags { get; set; }
        }

        [Fact]
        public void ToTableGivesBulkCopyColumnsAndRows()
        {
            var when = new DateTime(2024, 5, 6);
            // The List<string> property gets no column, nullable properties get their underlying
            // type because a DataColumn can't be Nullable<T>, and nulls are stored as DBNull.
            var table = new[] { new Row { Id = 1, Count = 3, When = when, Name = "a" }, new Row { Id = 2 } }.ToTable(true);

            Assert.Equal(new[] { "Id", "Count", "When", "Name" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName, table.Columns[2].ColumnName, table.Columns[3].ColumnName });
            Assert.Equal(4, table.Columns.Count);
            Assert.Equal(typeof(int), table.Columns["Count"].DataType);
            Assert.Equal(typeof(DateTime), table.Columns["When"].DataType);
            Assert.Equal(3, table.Rows[0]["Count"]);
            Assert.Equal(when, table.Rows[0]["When"]);
            Assert.Equal(DBNull.Value, table.Rows[1]["Count"]);
            Assert.Equal(DBNull.Value, table.Rows[1]["Name"]);
            // Every column type must be a key in the map, so a SQL type name exists for each
            // column.
            foreach (DataColumn column in table.Columns)
                Assert.True(ConvertToDataTable.SqlDbTypeConvertor.ContainsKey(column.DataType));
        }

        [Fact]
        public void SqlTypesCoverNullableForms()
        {
            // Nullable types are keys in their own right, so int? maps straight to "int".
            Assert.Equal("int", ConvertToDataTable.SqlDbTypeConvertor[typeof(int?)]);
            Assert.Equal("uniqueidentifier", ConvertToDataTable.SqlDbTypeConvertor[typeof(Guid?)]);
            Assert.Equal("nvarchar(max)", ConvertToDataTable.SqlDbTypeConvertor[typeof(string)]);
            Assert.Equal("varbinary(max)", ConvertToDataTable.SqlDbTypeConvertor[typeof(byte[])]);
        }
    }
}

/*
 * Adds bulk operations to a table's row collection. AddRange and RemoveRange loop over the given
 * rows and call the single-row Add and Remove. RemoveAllEmpty finds rows whose every column is
 * blank and hands them to RemoveRange. Each method throws ArgumentNullException for a null
 * collection or a null row sequence.
 */
using System;
using System.Linq;

namespace Branebex.Common.Utility
{
    public static class DataRowCollectionExtension
    {
        public static void RemoveAllEmpty(this System.Data.DataRowCollection dataRowCollection)
        {
            if (dataRowCollection == null)
            {
                throw new ArgumentNullException("dataRowCollection");
            }
            // Rows are gathered first and removed only after the loop, because removing from the
            // collection while the foreach walks it would end the enumeration with an exception.
            var toDelList = new System.Collections.Generic.List<System.Data.DataRow>();
            foreach (System.Data.DataRow dataRow in dataRowCollection)
            {
                int count = 0;
                for (int i = 0; i < dataRow.Table.Columns.Count; i++)
                {
                    // DBNull.Value prints as an empty string, so database nulls count as blank
                    // just like whitespace-only text. A table with no columns makes every row
                    // match, since zero blank columns equals zero columns.
                    if (dataRow[i] == null || string.IsNullOrWhiteSpace(dataRow[i].ToString()))
                    {
                        count++;
                    }
                }
                if (count == dataRow.Table.Columns.Count)
                {
                    toDelList.Add(dataRow);
                }
            }
            dataRowCollection.RemoveRange(toDelList);
        }
        
        public static void AddRange(this System.Data.DataRowCollection dataRowCollection, System.Collections.Generic.IEnumerable<System.Data.DataRow> collection)
        {
            if (dataRowCollection == null)
            {
                throw new ArgumentNullException("dataRowCollection");
            }
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }
            foreach (System.Data.DataRow dataRow in collection)
            {
                // Add expects rows built by this table's NewRow, and DataRowCollection rejects a
                // row that already belongs to another table.
                dataRowCollection.Add(dataRow);
            }
        }
        
        public static void RemoveRange(this System.Data.DataRowCollection dataRowCollection, System.Collections.Generic.IEnumerable<System.Data.DataRow> collection)
        {
            if (dataRowCollection == null)
            {
                throw new ArgumentNullException("dataRowCollection");
            }
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }
            foreach (System.Data.DataRow dataRow in collection)
            {
                // Remove takes the row out of the collection entirely rather than marking it
                // deleted, so no pending deletion is left for a later update.
                dataRowCollection.Remove(dataRow);
            }
        }

    }
}

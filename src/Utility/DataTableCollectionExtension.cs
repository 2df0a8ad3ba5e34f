/*
 * Strips blank rows from every table in a collection by calling the row-level RemoveAllEmpty on
 * each one; tables left with no rows stay in the collection.
 */
using System;
using System.Data;

namespace Branebex.Common.Utility
{
    public static class DataTableCollectionExtension
    {
        public static void RemoveAllEmpty(this DataTableCollection dataTableCollection)
        {
            if (dataTableCollection == null)
            {
                throw new ArgumentNullException("dataTableCollection");
            }
            foreach (DataTable dataTable in dataTableCollection)
            {
                dataTable.Rows.RemoveAllEmpty();
            }
        }
    }
}

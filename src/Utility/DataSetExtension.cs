/*
 * Exposes a data set's tables as an IEnumerable so LINQ operators can run over them.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Branebex.Common.Utility
{
    public static class DataSetExtension
    {
        
        public static IEnumerable<DataTable> AsEnumerable(this DataSet ds)
        {
            if (ds == null)
            {
                throw new ArgumentNullException("ds");
            }
            // Because this is an iterator, the null check runs on the first enumeration, not when
            // AsEnumerable is called.
            foreach (DataTable table in ds.Tables)
            {
                yield return table;
            }
        }
    }
}

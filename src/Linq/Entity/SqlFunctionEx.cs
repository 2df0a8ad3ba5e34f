/*
 * Random ordering for Entity Framework queries: the EdmFunction attribute maps NewId to SQL
 * Server's NEWID, so OrderByNewId sorts rows by a fresh GUID computed in the database.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Entity.Core.Objects.DataClasses;

namespace Branebex.Common.Linq.Entity
{
    public static class SqlFunctionEx
    {

        [EdmFunctionAttribute("SqlServer", "NEWID")]
        public static Guid NewId()
        {
            return Guid.NewGuid();
        }

        public static IQueryable<T> OrderByNewId<T>(this IQueryable<T> source)
        {
            return source.OrderBy(d => NewId());

        }
    }
}

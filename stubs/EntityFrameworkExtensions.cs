// Stand-in for EntityFramework.Extended's batch Delete on an ObjectSet: the rows that match the
// filter are deleted through the ObjectContext, and the number of rows deleted is returned.
using System;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Linq.Expressions;

namespace EntityFramework.Extensions
{
    public static class BatchExtensions
    {
        public static int Delete<TEntity>(this ObjectSet<TEntity> source, Expression<Func<TEntity, bool>> filter) where TEntity : class
        {
            foreach (var entity in source.Where(filter).ToList())
            {
                source.DeleteObject(entity);
            }
            return source.Context.SaveChanges();
        }
    }
}

using System;
using System.Linq;
using System.Linq.Expressions;
namespace Branebex.Common.Linq
{
    public static class ExpressionBuilder
    {
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
        {
            // Expression.And and Expression.Or are bitwise operators, not AndAlso and OrElse, so
            // both sides are always evaluated when compiled.
            return first.Compose(second, Expression.And);
        }

        /// <summary>
        /// The second lambda's parameters are rebound to the first's, so both bodies share one
        /// parameter and form a single lambda.
        /// </summary>
        public static Expression<T> Compose<T>(this Expression<T> first, Expression<T> second, Func<Expression, Expression, Expression> merge)
        {
            // build parameter map (from parameters of second to parameters of first)
            var map = first.Parameters.Zip(second.Parameters, (f, s) => new {f, s}).ToDictionary(p => p.s, p => p.f);

            // replace parameters in the second lambda expression with parameters from the first
            var secondBody = ParameterRebinder.ReplaceParameters(map,second.Body);

            // apply composition of lambda expression bodies to parameters from the first expression
            return Expression.Lambda<T>(merge(first.Body, secondBody), first.Parameters);
        }
        public static Expression<Func<T,bool>> Or<T>(this Expression<Func<T,bool>> first,Expression<Func<T,bool>> second)
        {
            return first.Compose(second, Expression.Or);
        }

    }
}

/*
 * Rewrites an expression tree so that chosen parameters are swapped for others, which lets two
 * lambdas share one parameter set when their bodies are combined. The visitor walks the tree and
 * replaces each parameter that appears as a key in the map.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
namespace Branebex.Common.Linq
{
    public sealed class ParameterRebinder : ExpressionVisitor
    {
        private readonly Dictionary<ParameterExpression, ParameterExpression> map;
        public ParameterRebinder(Dictionary<ParameterExpression,ParameterExpression> map)
        {
            // A null map is treated as empty, so visiting returns a tree with the same parameters.
            this.map = map ?? new Dictionary<ParameterExpression, ParameterExpression>();
        }
        public static Expression ReplaceParameters(Dictionary<ParameterExpression, ParameterExpression> map,Expression exp)
        {
            return new ParameterRebinder(map).Visit(exp);
        }
        protected override Expression VisitParameter(ParameterExpression p)
        {
            ParameterExpression replacement;
            // Parameters absent from the map are kept, so the rebuilt tree can still reference
            // them.
            if (map.TryGetValue(p, out replacement))
            {
                p = replacement;
            }
            return base.VisitParameter(p);
        }
    }
}

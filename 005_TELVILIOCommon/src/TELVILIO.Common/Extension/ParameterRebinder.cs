/*
 * An expression visitor that swaps each parameter found as a key in the map for its mapped
 * parameter and leaves other nodes to the base visitor. ReplaceParameters builds one visitor and
 * returns the rewritten tree.
 */
using System.Collections.Generic;
using System.Linq.Expressions;

namespace TELVILIO.Common.Extension
{
    public class ParameterRebinder : ExpressionVisitor
    {
        private readonly Dictionary<ParameterExpression, ParameterExpression> map;

        public ParameterRebinder(Dictionary<ParameterExpression, ParameterExpression> map)
        {
            // A null map acts as an empty one, so no parameter is replaced.
            this.map = map ?? new Dictionary<ParameterExpression, ParameterExpression>();
        }

        public static Expression ReplaceParameters(Dictionary<ParameterExpression, ParameterExpression> map, Expression exp)
        {
            return new ParameterRebinder(map).Visit(exp);
        }

        protected override Expression VisitParameter(ParameterExpression p)
        {
            ParameterExpression replacement;
            if (map.TryGetValue(p, out replacement))
            {
                p = replacement;
            }
            return base.VisitParameter(p);
        }
    }
}

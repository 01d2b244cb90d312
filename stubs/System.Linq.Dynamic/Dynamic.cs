// Replacement for the System.Linq.Dynamic package, which no registry serves here:
// the members TELVILIO calls (OrderBy with a string ordering, DynamicExpression.ParseLambda),
// handed on to the served System.Linq.Dynamic.Core.
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;

namespace System.Linq.Dynamic
{
    public static class DynamicQueryable
    {
        public static IQueryable<T> OrderBy<T>(this IQueryable<T> source, string ordering, params object[] values)
        {
            return DynamicQueryableExtensions.OrderBy(source, ordering, values);
        }
    }

    public static class DynamicExpression
    {
        public static Expression<Func<T, S>> ParseLambda<T, S>(string expression, params object[] values)
        {
            return DynamicExpressionParser.ParseLambda<T, S>(ParsingConfig.Default, false, expression, values);
        }
    }
}

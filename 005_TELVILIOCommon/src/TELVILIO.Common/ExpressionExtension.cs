/*
 * Builds LINQ predicates and orderings at run time. Compose, And and Or merge two predicate
 * lambdas into one lambda over a shared parameter list. OrderBy turns a "Property direction"
 * string into a typed Queryable.OrderBy or OrderByDescending call through reflection. ToExpression
 * turns ApiRequestFilter objects into a Dynamic LINQ where-string with numbered placeholders and
 * parses it into a predicate; the two static fields check each filter's field and operator before
 * any text is appended. EncodeForLike is a separate helper for SQL LIKE patterns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Linq.Dynamic;
using System.Text.RegularExpressions;
using TELVILIO.Common.Models;

namespace TELVILIO.Common.Extension
{
    public static class ExpressionExtension
    {
        /// <summary>
        /// Operators are compared after trimming and upper-casing, so "contains" or " &lt;= " pass
        /// the check. CONTAINS becomes a method call, while the other operators are placed between
        /// the field and the placeholder.
        /// </summary>
        private static readonly string[] AllowedOperators = { "=", "==", "!=", "<>", "<", "<=", ">", ">=", "CONTAINS" };
        /// <summary>
        /// Accepts one or more identifiers joined by dots, such as Name or Customer.City; spaces,
        /// parentheses and operator characters are rejected.
        /// </summary>
        private static readonly Regex FieldPattern = new Regex(@"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)*$");

        /// <summary>
        /// Compose the specified method result when first lamda expression and second lambda expressions are composed
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <param name="merge"></param>
        /// <returns></returns>
        public static Expression<T> Compose<T>(this Expression<T> first, Expression<T> second, Func<Expression, Expression, Expression> merge)
        {
            // Pairs parameters by position, mapping each of second's parameters to first's
            // parameter at the same index. The rebuilt second body and first's body are then
            // joined by merge under first's parameter list, so the result takes a single set of
            // parameters.
            var map = first.Parameters.Select((f, i) => new { f, s = second.Parameters[i] }).ToDictionary(p => p.s, p => p.f);
            var secondBody = ParameterRebinder.ReplaceParameters(map, second.Body);
            return Expression.Lambda<T>(merge(first.Body, secondBody), first.Parameters);
        }

        /// <summary>
        /// And method query result when two lambda expressions are composed
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <returns></returns>
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
        {
            return first.Compose(second, Expression.And);
        }

        /// <summary>
        /// Or method query result when two lambda expressions are composed
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <returns></returns>
        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
        {
            return first.Compose(second, Expression.Or);
        }

        /// <summary>
        /// SortBy property with Expression Tree.Specify the order of the query result
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="sortExpression"></param>
        /// <returns></returns>
        public static IQueryable<T> OrderBy<T>(this IQueryable<T> source, string sortExpression)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source", "source is null.");
            }
            if (string.IsNullOrEmpty(sortExpression))
            {
                throw new ArgumentException("sortExpression is null or empty.", "sortExpression");
            }

            // Splits on single spaces. The first part names the property and the second, if
            // present, gives the direction; any further parts are ignored. A leading space leaves
            // parts[0] empty, and the source is returned unsorted.
            var parts = sortExpression.Split(' ');
            bool isDescending = false;
            string propName = "";
            Type type = typeof(T);

            //If sortExpression does not contain 'DESC', the ascending OrderBy is used
            if (parts.Length != 0 && parts[0] != "")
            {
                propName = parts[0];
                if (parts.Length > 1)
                {
                    // The direction test is a substring check for "esc". "DESC" and "desc" sort
                    // descending, while "ASC" or any other word sorts ascending.
                    isDescending = parts[1].ToLower().Contains("esc");
                }

                // GetProperty is case-sensitive and finds only public properties, so "name" does
                // not match Name and the code throws below.
                PropertyInfo prop = type.GetProperty(propName);

                if (prop == null)
                {
                    throw new ArgumentException(string.Format("No property '{0}' on type '{1}'", propName, type.Name));
                }

                // Reflection is needed because the property type is known only at run time. The
                // key selector must be typed Func<T, TProperty> for the generic Queryable method
                // to be closed over it.
                var funcType = typeof(Func<,>).MakeGenericType(type, prop.PropertyType);

                var lambdaBuilder = typeof(Expression).GetMethods().First(x =>
                    x.Name == "Lambda" && x.ContainsGenericParameters && x.GetParameters().Length == 2)
                    .MakeGenericMethod(funcType);

                var parameterExpression = Expression.Parameter(type);
                var propertyExpression = Expression.Property(parameterExpression, prop);
                var sortLambda = lambdaBuilder.Invoke(null, new object[] { propertyExpression, new ParameterExpression[] { parameterExpression } });
                // Picks the two-parameter overload (source and key selector, no comparer) and
                // closes it over T and the property type. For "Price desc" on a type with a
                // decimal Price, this calls OrderByDescending<T, decimal>(source, x => x.Price).
                var result = typeof(Queryable).GetMethods().FirstOrDefault(
                        x => x.Name == (isDescending ? "OrderByDescending" : "OrderBy")
                            && x.GetParameters().Length == 2)
                    .MakeGenericMethod(type, prop.PropertyType)
                    .Invoke(null, new object[] { source, sortLambda });

                return (IQueryable<T>)result;
            }

            return source;
        }

        /// <summary>
        /// Returns null when the list is null or empty, or when every filter's Value is null.
        /// Otherwise each remaining filter adds one condition, and the conditions are joined with
        /// AND.
        /// </summary>
        public static Expression<Func<T, bool>> ToExpression<T>(this List<ApiRequestFilter> source)
        {
            string sqlWhere = "";
            if (source == null || (source != null && source.Count == 0))
            {
                return null;
            }

            // Filters with a null Value are dropped before numbering, so the placeholders @0, @1
            // and so on line up with positions in dictionaryValue and with the kept filters.
            List<ApiRequestFilter> clearedFilter = source.Where(c => c.Value != null).ToList();
            object[] dictionaryValue = new object[clearedFilter.Count];

            foreach (var item in clearedFilter)
            {
                var idx = clearedFilter.IndexOf(item);
                var currentOperator = item.Operator.Trim().ToUpper();
                // Any filter that fails a check stops the whole conversion with an
                // ArgumentException.
                if (item.Field == null || !FieldPattern.IsMatch(item.Field) || !AllowedOperators.Contains(currentOperator))
                {
                    throw new ArgumentException(string.Format("Invalid filter on field '{0}'.", item.Field));
                }
                // Values that ObjectExtension.IsNumber accepts are parsed as long from their
                // string form. For example, Age with "<" and 18 appends " Age<@0" and stores 18L
                // as parameter 0.
                if (ObjectExtension.IsNumber(item.Value))
                {
                    dictionaryValue[idx] = long.Parse(item.Value.ToString());
                    sqlWhere += (idx > 0 ? " AND " : " ") + item.Field + currentOperator + "@" + idx.ToString();
                }
                else if (item.Value.GetType() == typeof(DateTime))
                {
                    dictionaryValue[idx] = Convert.ToDateTime(item.Value).Date;
                    sqlWhere += (idx > 0 ? " AND " : " ") + item.Field + ".Value.Date" + currentOperator + "@" + idx.ToString();
                }
                else
                {
                    dictionaryValue[idx] = item.Value;
                    if (currentOperator == "CONTAINS")
                    {
                        // CONTAINS becomes a method call on the field. For example, Name with
                        // CONTAINS "ab" at index 1 gives " AND Name.CONTAINS(@1)".
                        sqlWhere += (idx > 0 ? " AND " : " ") + item.Field + ".CONTAINS(@" + idx.ToString() + ")";
                    }
                    else
                    {
                        sqlWhere += (idx > 0 ? " AND " : " ") + item.Field + currentOperator + "@" + idx.ToString();
                    }
                }
            }

            if (dictionaryValue.Length != 0)
            {
                // ParseLambda binds each @n to dictionaryValue[n] and resolves field names against
                // T's members. A field that T does not have fails during parsing.
                return System.Linq.Dynamic.DynamicExpression.ParseLambda<T, bool>(sqlWhere, dictionaryValue);  // "Age < @0 and Gender = @1", 18, Gender.Male
            }
            return null;

        }

       /// <summary>
       /// Escapes for SQL Server LIKE bracket syntax and wraps the term for a substring match, so
       /// "50%" becomes "%50[%]%". "[" is replaced first; replacing it after "%" would re-escape
       /// the brackets just added.
       /// </summary>
       public static string EncodeForLike(this string term)
        {
            term = term.Replace("[", "[[]").Replace("%", "[%]");
            return "%" + term + "%";
        }
    }
}

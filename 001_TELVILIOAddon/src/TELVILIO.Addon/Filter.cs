/*
 * Extends a caller's SQL query, in place through ref, with ' and ...' conditions from a request's
 * filters, binding each value as a Dapper parameter named after its field; the query must already
 * have a WHERE clause.
 */
using Dapper;
using TELVILIO.Common.Extension;
using TELVILIO.Common.Models;
using System;
using System.Data;
using System.Text.RegularExpressions;

namespace TELVILIO.Addon
{
    public static class FilterExtension
    {
        public static void SetFilter(this ApiRequestList value, ref string sql, ref DynamicParameters parameters)
        {
            if (value.Filters != null && value.Filters.Count > 0)
            {
                foreach (var item in value.Filters)
                {
                    if (item.Field != null && item.Value != null)
                    {
                        // The field is spliced into the SQL text rather than bound, so only plain
                        // identifier names are used; others are skipped.
                        if (!Regex.IsMatch(item.Field, "^[A-Za-z_][A-Za-z0-9_]*$"))
                            continue;

                        // Matched case-insensitively; other operators add nothing. Example: Field
                        // Nama, Operator contains gives ' and Nama like @Nama '.
                        switch (item.Operator.ToUpper())
                        {
                            case "CONTAINS":
                                sql += string.Format(" and {0} like @{0} ", item.Field);
                                var textlike = item.Value.ToString().EncodeForLike();
                                parameters.Add(item.Field, textlike);
                                break;
                            case "=":
                                sql += string.Format(" and {0} {1} @{0} ", item.Field, item.Operator);
                                parameters.Add(item.Field, item.Value);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }
    }
}

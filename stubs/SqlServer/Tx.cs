// Stands in for SQL Server's T-SQL dialect: turns one statement parsed by ScriptDom into PostgreSQL text.
// Names: every SQL Server database is a PostgreSQL schema (lower case); dbo maps to the database's schema,
// another schema S of database D to "d__s"; identifiers are folded to lower case and quoted.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStub
{
    /// <summary>
    /// Turns one parsed T-SQL statement into PostgreSQL text by walking the ScriptDom tree and
    /// appending to B, with the statement methods (SelectStatement, Insert, Update, Delete, Merge)
    /// calling Query, From, Bool and E, which recurse into one another for nested queries and
    /// expressions. Each variable that is referenced becomes a positional parameter $n: its Var is
    /// appended to Args once and reused when it appears again. Session values such as the row
    /// count, the last identity and the last error are written in as literals, so the text reflects
    /// the session as it was when the statement was translated. Alongside the text, the caller
    /// reads CurCmd, TopNames and ExtraIdCol. Any construct the translator cannot map throws
    /// SqlErr.
    /// </summary>
    class Tx
    {
        const StringComparison OIC = StringComparison.OrdinalIgnoreCase;
        readonly Session S;
        public readonly StringBuilder B = new StringBuilder();
        public readonly List<Var> Args = new List<Var>();
        public Dictionary<string, string> TopNames;       // lower-case output name -> name as written
        public string IdentityTable;                      // INSERT target whose identity value is captured
        public bool ExtraIdCol;                           // last RETURNING column is the captured identity
        public int CurCmd = 0xC1;
        public Tx(Session s) { S = s; }
        public override string ToString() => B.ToString();
        Tx W(string s) { B.Append(s); return this; }

        public static string Q(string id) => "\"" + id.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
        public static string Lit(string s) => "'" + s.Replace("'", "''") + "'";

        public string SchemaOf(string db, string schema)
        {
            if (schema != null && schema.Equals("sys", OIC)) return "sys";
            if (schema != null && schema.Equals("information_schema", OIC)) return "tds_is";
            var d = (db ?? S.Db).ToLowerInvariant();
            return schema == null || schema.Equals("dbo", OIC) ? d : d + "__" + schema.ToLowerInvariant();
        }
        public HashSet<string> Ctes_ = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public string Table(SchemaObjectName n)
        {
            var b = n.BaseIdentifier.Value;
            if (b.StartsWith("#")) return "pg_temp." + Q(b);
            if (n.SchemaIdentifier == null && n.DatabaseIdentifier == null && Ctes_.Contains(b)) return Q(b);
            return Q(SchemaOf(n.DatabaseIdentifier?.Value, n.SchemaIdentifier?.Value)) + "." + Q(b);
        }
        public (string schema, string table) TableParts(SchemaObjectName n)
        {
            var b = n.BaseIdentifier.Value;
            if (b.StartsWith("#")) return ("pg_temp", b.ToLowerInvariant());
            return (SchemaOf(n.DatabaseIdentifier?.Value, n.SchemaIdentifier?.Value), b.ToLowerInvariant());
        }

        // ---------- parameters ----------
        void Param(Var v, bool bare)
        {
            int i = Args.IndexOf(v);
            if (i < 0) { Args.Add(v); i = Args.Count - 1; }
            B.Append('$').Append(i + 1);
            if (v.IsString && !bare) B.Append("::text");
        }
        Var Find(string name)
        {
            var v = S.FindVar(name);
            if (v == null) throw new SqlErr(137, $"Must declare the scalar variable \"{name}\".");
            return v;
        }
        void Const(object value, string pgType)
        {
            if (value == null || value is DBNull) { W("NULL::" + pgType); return; }
            W("(" + System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) + ")::" + pgType);
        }

        // ---------- types ----------
        public static string PgType(DataTypeReference dt, bool ddl = false)
        {
            if (dt is SqlDataTypeReference s)
            {
                var p = s.Parameters.Select(x => x is MaxLiteral ? "max" : x.Value).ToList();
                bool max = p.Count > 0 && p[0] == "max";
                switch (s.SqlDataTypeOption)
                {
                    case SqlDataTypeOption.BigInt: return "bigint";
                    case SqlDataTypeOption.Int: return "integer";
                    case SqlDataTypeOption.SmallInt: case SqlDataTypeOption.TinyInt: return "smallint";
                    case SqlDataTypeOption.Bit: return "boolean";
                    case SqlDataTypeOption.Decimal: case SqlDataTypeOption.Numeric:
                        return p.Count == 0 ? "numeric(18,0)" : "numeric(" + string.Join(",", p) + ")";
                    case SqlDataTypeOption.Money: return "numeric(19,4)";
                    case SqlDataTypeOption.SmallMoney: return "numeric(10,4)";
                    case SqlDataTypeOption.Float: return p.Count > 0 && int.Parse(p[0]) <= 24 ? "real" : "double precision";
                    case SqlDataTypeOption.Real: return "real";
                    case SqlDataTypeOption.DateTime: case SqlDataTypeOption.SmallDateTime: case SqlDataTypeOption.DateTime2: return "timestamp";
                    case SqlDataTypeOption.Date: return "date";
                    case SqlDataTypeOption.Time: return "time";
                    case SqlDataTypeOption.DateTimeOffset: return "timestamptz";
                    // Without a length, a CHAR or VARCHAR in a CAST or CONVERT becomes unbounded
                    // varchar here. SQL Server defaults to length 30 there, so CAST of a
                    // 40-character string AS varchar keeps all 40 characters here but only 30 in
                    // SQL Server.
                    case SqlDataTypeOption.Char: case SqlDataTypeOption.NChar:
                        return p.Count == 0 ? (ddl ? "char(1)" : "varchar") : "char(" + p[0] + ")";
                    case SqlDataTypeOption.VarChar: case SqlDataTypeOption.NVarChar:
                        return p.Count == 0 ? (ddl ? "varchar(1)" : "varchar") : max ? "text" : "varchar(" + p[0] + ")";
                    case SqlDataTypeOption.Text: case SqlDataTypeOption.NText: return "text";
                    case SqlDataTypeOption.Binary: case SqlDataTypeOption.VarBinary: case SqlDataTypeOption.Image:
                    case SqlDataTypeOption.Timestamp: case SqlDataTypeOption.Rowversion: return "bytea";
                    case SqlDataTypeOption.UniqueIdentifier: return "uuid";
                    case SqlDataTypeOption.Sql_Variant: return "text";
                }
                throw new SqlErr(2715, $"Column, parameter, or variable: Cannot find data type {s.SqlDataTypeOption}.");
            }
            if (dt is XmlDataTypeReference) return "text";
            var n = dt.Name.BaseIdentifier.Value.ToLowerInvariant();
            return n == "sysname" ? "varchar(128)" : n == "json" ? "text" : "text";
        }
        public static bool IsStrType(DataTypeReference dt) => dt is SqlDataTypeReference s
            ? s.SqlDataTypeOption is SqlDataTypeOption.Char or SqlDataTypeOption.NChar or SqlDataTypeOption.VarChar or SqlDataTypeOption.NVarChar
                or SqlDataTypeOption.Text or SqlDataTypeOption.NText or SqlDataTypeOption.Sql_Variant
            : true;

        // ---------- scalar expressions ----------
        static readonly HashSet<string> StrFuncs = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "concat", "upper", "lower", "ltrim", "rtrim", "trim", "left", "right", "substring", "replace", "replicate", "space", "str", "format", "stuff", "reverse", "newid", "db_name", "concat_ws" };
        bool IsStr(ScalarExpression e)
        {
            switch (e)
            {
                case StringLiteral _: return true;
                case VariableReference v: return S.FindVar(v.Name)?.IsString == true;
                case CastCall c: return IsStrType(c.DataType);
                case ConvertCall c: return IsStrType(c.DataType);
                case FunctionCall f: return StrFuncs.Contains(f.FunctionName.Value) || (f.FunctionName.Value.Equals("isnull", OIC) && f.Parameters.Any(IsStr));
                case LeftFunctionCall _: case RightFunctionCall _: return true;
                case BinaryExpression b: return b.BinaryExpressionType == BinaryExpressionType.Add && (IsStr(b.FirstExpression) || IsStr(b.SecondExpression));
                case ParenthesisExpression p: return IsStr(p.Expression);
                case SearchedCaseExpression c: return c.WhenClauses.Any(w => IsStr(w.ThenExpression)) || (c.ElseExpression != null && IsStr(c.ElseExpression));
                case CoalesceExpression c: return c.Expressions.Any(IsStr);
            }
            return false;
        }
        static bool Plain(ScalarExpression e) => e is VariableReference || e is Literal || e is GlobalVariableExpression;

        public void E(ScalarExpression e, bool bare = false)
        {
            switch (e)
            {
                case null: W("NULL"); return;
                case ColumnReferenceExpression c: Col(c); return;
                case VariableReference v: Param(Find(v.Name), bare); return;
                case GlobalVariableExpression g: Global(g.Name); return;
                case IntegerLiteral i: W(i.Value); return;
                case NumericLiteral n: W(n.Value); return;
                case RealLiteral r: W(r.Value + "::double precision"); return;
                case MoneyLiteral m: W(m.Value.TrimStart('$')); return;
                case StringLiteral s: W(Lit(s.Value)); return;
                case NullLiteral _: W("NULL"); return;
                case DefaultLiteral _: W("DEFAULT"); return;
                case BinaryLiteral b: W("'\\x" + (b.Value.StartsWith("0x", OIC) ? b.Value.Substring(2) : b.Value) + "'::bytea"); return;
                case ParenthesisExpression p: W("("); E(p.Expression, bare); W(")"); return;
                case UnaryExpression u:
                    W(u.UnaryExpressionType == UnaryExpressionType.Negative ? "-" : u.UnaryExpressionType == UnaryExpressionType.BitwiseNot ? "~" : "+");
                    E(u.Expression); return;
                case BinaryExpression b: Binary(b); return;
                case FunctionCall f: Func(f); return;
                case LeftFunctionCall l: W("left("); E(l.Parameters[0]); W(", "); E(l.Parameters[1]); W(")"); return;
                case RightFunctionCall r: W("right("); E(r.Parameters[0]); W(", "); E(r.Parameters[1]); W(")"); return;
                case CastCall c: Cast(c.Parameter, c.DataType); return;
                // TRY_CAST and TRY_CONVERT are written as plain casts. SQL Server returns NULL
                // when the conversion fails, but here PostgreSQL raises an error instead.
                // Likewise, PARSE below ignores any culture given with USING.
                case TryCastCall c: Cast(c.Parameter, c.DataType); return;
                case ConvertCall c: Convert(c.Parameter, c.DataType, c.Style); return;
                case TryConvertCall c: Convert(c.Parameter, c.DataType, c.Style); return;
                case ParseCall c: Cast(c.StringValue, c.DataType); return;
                case SearchedCaseExpression c:
                    W("CASE");
                    foreach (var w in c.WhenClauses) { W(" WHEN "); Bool(w.WhenExpression); W(" THEN "); E(w.ThenExpression); }
                    if (c.ElseExpression != null) { W(" ELSE "); E(c.ElseExpression); }
                    W(" END"); return;
                case SimpleCaseExpression c:
                    W("CASE "); E(c.InputExpression);
                    foreach (var w in c.WhenClauses) { W(" WHEN "); E(w.WhenExpression, true); W(" THEN "); E(w.ThenExpression); }
                    if (c.ElseExpression != null) { W(" ELSE "); E(c.ElseExpression); }
                    W(" END"); return;
                case CoalesceExpression c: W("coalesce("); List(c.Expressions); W(")"); return;
                case NullIfExpression n: W("nullif("); E(n.FirstExpression); W(", "); E(n.SecondExpression, true); W(")"); return;
                case IIfCall i: W("CASE WHEN "); Bool(i.Predicate); W(" THEN "); E(i.ThenExpression); W(" ELSE "); E(i.ElseExpression); W(" END"); return;
                case ScalarSubquery q: W("("); Query(q.QueryExpression); W(")"); return;
                case ParameterlessCall p:
                    // SESSION_USER, SYSTEM_USER and USER are fixed to 'dbo', unlike SQL Server,
                    // which returns the actual user or login name.
                    W(p.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp ? "tds.dt(statement_timestamp()::timestamp)"
                      : p.ParameterlessCallType == ParameterlessCallType.CurrentDate ? "current_date" : "'dbo'"); return;
            }
            throw new SqlErr(102, "Not supported by this SQL Server stand-in: " + e.GetType().Name);
        }
        void List(IEnumerable<ScalarExpression> es) { bool f = true; foreach (var x in es) { if (!f) W(", "); f = false; E(x); } }

        void Global(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "@@rowcount": W(S.RowCount.ToString()); return;
                case "@@identity": Const(S.ScopeIdentity, "numeric"); return;
                case "@@trancount": W(S.TranCount.ToString()); return;
                case "@@error": W((S.LastErr?.Number ?? 0).ToString()); return;
                case "@@spid": W(S.Spid.ToString()); return;
                case "@@version": W(Lit("Microsoft SQL Server 2016 (SP2) - 13.0.5026.0 (stand-in over PostgreSQL)")); return;
                // @@SERVERNAME, @@FETCH_STATUS and @@OPTIONS are fixed values in this stub. SQL
                // Server reports the server's name, 0 after a successful FETCH, and the bitmask of
                // SET options in force. As a result, a cursor loop that tests @@FETCH_STATUS = 0
                // never runs its body here.
                case "@@servername": W("'localhost'"); return;
                case "@@fetch_status": W("-1"); return;
                case "@@options": W("0"); return;
            }
            throw new SqlErr(137, $"Must declare the scalar variable \"{name}\".");
        }

        void Col(ColumnReferenceExpression c)
        {
            if (c.ColumnType == ColumnType.Wildcard) { if (c.MultiPartIdentifier != null) { Ident(c.MultiPartIdentifier.Identifiers, c.MultiPartIdentifier.Count); W("."); } W("*"); return; }
            if (c.MultiPartIdentifier == null) throw new SqlErr(207, "Invalid column name.");
            var ids = c.MultiPartIdentifier.Identifiers;
            if (ids.Count == 1 && Pseudo != null && Pseudo.TryGetValue(ids[0].Value.ToLowerInvariant(), out var ps)) { W(ps); return; }
            Ident(ids, ids.Count);
        }
        public Dictionary<string, string> Pseudo;   // e.g. $action in MERGE OUTPUT
        public string DropQualifier;                // "inserted"/"deleted" in OUTPUT lists
        void Ident(IList<Identifier> ids, int n)
        {
            if (n >= 3)
            {   // [db.]schema.table.column
                int t = n - 2;
                W(Q(SchemaOf(n >= 4 ? ids[n - 4].Value : null, ids[n - 3].Value))).W(".").W(Q(ids[t].Value)).W(".").W(Q(ids[n - 1].Value));
                return;
            }
            if (n == 2 && DropQualifier != null && (ids[0].Value.Equals("inserted", OIC) || ids[0].Value.Equals("deleted", OIC)))
            { W(DropQualifier == "" ? Q(ids[1].Value) : DropQualifier + "." + Q(ids[1].Value)); return; }
            for (int i = 0; i < n; i++) { if (i > 0) W("."); W(Q(ids[i].Value)); }
        }

        void Binary(BinaryExpression b)
        {
            string op;
            switch (b.BinaryExpressionType)
            {
                case BinaryExpressionType.Add: op = IsStr(b.FirstExpression) || IsStr(b.SecondExpression) ? " || " : " + "; break;
                case BinaryExpressionType.Subtract: op = " - "; break;
                case BinaryExpressionType.Multiply: op = " * "; break;
                case BinaryExpressionType.Divide: op = " / "; break;
                case BinaryExpressionType.Modulo: op = " % "; break;
                case BinaryExpressionType.BitwiseAnd: op = " & "; break;
                case BinaryExpressionType.BitwiseOr: op = " | "; break;
                case BinaryExpressionType.BitwiseXor: op = " # "; break;
                default: op = " || "; break;
            }
            E(b.FirstExpression); W(op); E(b.SecondExpression);
        }

        void Cast(ScalarExpression x, DataTypeReference dt)
        {
            var t = PgType(dt);
            if (t == "boolean" && x is StringLiteral sl) { W(sl.Value.Trim().ToLowerInvariant() is "1" or "true" ? "true" : "false"); return; }
            if (t == "boolean") { W("tds.tobit("); E(x); W(")"); return; }
            W("CAST("); E(x); W(" AS " + t + ")");
        }
        void Convert(ScalarExpression x, DataTypeReference dt, ScalarExpression style)
        {
            if (style is IntegerLiteral st && IsStrType(dt))
            {
                string f = st.Value switch
                {
                    "101" => "MM/DD/YYYY", "103" => "DD/MM/YYYY", "104" => "DD.MM.YYYY", "105" => "DD-MM-YYYY", "111" => "YYYY/MM/DD",
                    "112" => "YYYYMMDD", "108" => "HH24:MI:SS", "120" => "YYYY-MM-DD HH24:MI:SS", "121" => "YYYY-MM-DD HH24:MI:SS.MS",
                    "126" => "YYYY-MM-DD\"T\"HH24:MI:SS.MS", "23" => "YYYY-MM-DD", _ => null
                };
                if (f != null) { W("to_char("); E(x); W(", " + Lit(f) + ")"); return; }
            }
            Cast(x, dt);
        }

        static string Part(ScalarExpression e)
        {
            var s = e is ColumnReferenceExpression c ? c.MultiPartIdentifier.Identifiers.Last().Value : e is Literal l ? l.Value : e.ToString();
            switch (s.ToLowerInvariant())
            {
                case "yy": case "yyyy": case "year": return "year";
                case "qq": case "q": case "quarter": return "quarter";
                case "mm": case "m": case "month": return "month";
                case "dy": case "y": case "dayofyear": return "doy";
                case "dd": case "d": case "day": return "day";
                case "wk": case "ww": case "week": return "week";
                case "dw": case "weekday": return "dow";
                case "hh": case "hour": return "hour";
                case "mi": case "n": case "minute": return "minute";
                case "ss": case "s": case "second": return "second";
                case "ms": case "millisecond": return "millisecond";
            }
            return s.ToLowerInvariant();
        }

        void Func(FunctionCall f)
        {
            var name = f.FunctionName.Value.ToLowerInvariant();
            var a = f.Parameters;
            if (f.CallTarget != null && !(f.CallTarget is MultiPartIdentifierCallTarget)) throw new SqlErr(102, "Method calls are not supported.");
            switch (name)
            {
                case "isnull": W("coalesce("); E(a[0]); W(", "); E(a[1]); W(")"); return;
                case "getdate": case "current_timestamp": W("tds.dt(statement_timestamp()::timestamp)"); return;   // datetime: 1/300 s
                case "getutcdate": W("tds.dt(statement_timestamp() AT TIME ZONE 'UTC')"); return;
                case "sysdatetime": W("statement_timestamp()::timestamp"); return;
                case "sysutcdatetime": W("(statement_timestamp() AT TIME ZONE 'UTC')"); return;
                case "sysdatetimeoffset": W("statement_timestamp()"); return;
                case "newid": W("gen_random_uuid()"); return;
                case "len": W("length(rtrim("); E(a[0]); W("))"); return;
                case "datalength": W("octet_length("); E(a[0]); W(")"); return;
                case "substring": W("substr("); List(a); W(")"); return;
                case "replicate": W("repeat("); List(a); W(")"); return;
                case "scope_identity": Const(S.ScopeIdentity, "numeric"); return;
                // The table argument is ignored, so this gives the session's last identity value.
                // SQL Server's IDENT_CURRENT returns the last identity generated for that
                // particular table by any session.
                case "ident_current": Const(S.ScopeIdentity, "numeric"); return;
                case "error_message": W(S.LastErr == null ? "NULL::text" : Lit(S.LastErr.Message)); return;
                case "error_number": W(S.LastErr == null ? "NULL::int" : S.LastErr.Number.ToString()); return;
                case "error_severity": W(S.LastErr == null ? "NULL::int" : S.LastErr.Class.ToString()); return;
                // ERROR_STATE is always 1 when an error exists, and ERROR_LINE and ERROR_PROCEDURE
                // are always NULL. SQL Server reports the actual state, line and procedure of the
                // error.
                case "error_state": W(S.LastErr == null ? "NULL::int" : "1"); return;
                case "error_line": case "error_procedure": W("NULL"); return;
                // Only 1 or 0 can result, because the value depends on the transaction count
                // alone. SQL Server also returns -1 for a transaction that can no longer be
                // committed.
                case "xact_state": W(S.TranCount > 0 ? "1" : "0"); return;
                // DB_NAME with an argument gives an empty string here, whereas SQL Server returns
                // the name of the database with that ID.
                case "db_name": W(Lit(a.Count == 0 ? S.Db : "")); return;
                // The argument is ignored and the result is always 1. SQL Server returns the ID of
                // the named database, or NULL if there is no such database.
                case "db_id": W("1"); return;
                // All of these user and login functions return the fixed name 'dbo', whereas SQL
                // Server returns the database user or login of the session.
                case "user_name": case "suser_sname": case "suser_name": case "current_user": W("'dbo'"); return;
                case "host_name": W("'localhost'"); return;
                case "app_name": W(Lit(S.AppName ?? "")); return;
                case "year": case "month": case "day":
                    W("date_part('" + name + "', "); E(a[0]); W(")::int"); return;
                // This passes the unit to PostgreSQL's date_part, and three units come out
                // differently from SQL Server. dw gives 0 for Sunday through 6 for Saturday, which
                // is one less than SQL Server under its default DATEFIRST of 7. week gives the ISO
                // week number, so a January 1 that falls on a Friday is week 53 here but week 1 in
                // SQL Server. millisecond includes the whole seconds, so 12.345 seconds gives
                // 12345 rather than 345.
                case "datepart": W("date_part('" + Part(a[0]) + "', "); E(a[1]); W(")::int"); return;
                // Only month yields a month name. Every other unit, including year, gives the
                // weekday name, whereas SQL Server returns the requested part as text.
                case "datename": W("to_char("); E(a[1]); W(", " + (Part(a[0]) == "month" ? "'FMMonth'" : "'FMDay'") + ")"); return;
                case "dateadd":
                    {
                        var p = Part(a[0]);
                        W("("); E(a[2]); W(" + ("); E(a[1]);
                        W(p == "quarter" ? ") * interval '3 month')" : p == "millisecond" ? ") * interval '1 millisecond')" : ") * interval '1 " + p + "')");
                        return;
                    }
                case "datediff": case "datediff_big": W("tds.datediff('" + Part(a[0]) + "', "); E(a[1]); W(", "); E(a[2]); W(")"); return;
                // A second argument, which SQL Server adds as a number of months before finding
                // the month end, is ignored here.
                case "eomonth": W("(date_trunc('month', "); E(a[0]); W(") + interval '1 month - 1 day')::date"); return;
                case "count": case "count_big":
                    W("count(");
                    if (f.UniqueRowFilter == UniqueRowFilter.Distinct) W("DISTINCT ");
                    if (a.Count == 1 && a[0] is ColumnReferenceExpression cr && cr.ColumnType == ColumnType.Wildcard && cr.MultiPartIdentifier == null) W("*"); else List(a);
                    W(")"); Over(f.OverClause);
                    if (name == "count") W("::int");
                    return;
                case "object_id": W("tds.object_id("); E(a[0]); W(", " + Lit(S.Db.ToLowerInvariant()) + ")"); return;
                case "col_length": W("tds.col_length("); E(a[0]); W(", "); E(a[1]); W(", " + Lit(S.Db.ToLowerInvariant()) + ")"); return;
                // The argument is ignored and the result is always 1. SQL Server returns each
                // schema's own ID, and NULL for a schema that does not exist.
                case "schema_id": W("1"); return;
                // The argument is not checked, so the result is always true. SQL Server returns 1
                // only for valid JSON, and 0 otherwise.
                case "isjson": W("true"); return;
            }
            // pass through: pg_catalog or a compatible function of schema tds
            W(name + "(");
            if (f.UniqueRowFilter == UniqueRowFilter.Distinct) W("DISTINCT ");
            List(a);
            W(")");
            Over(f.OverClause);
        }

        void Over(OverClause o)
        {
            if (o == null) return;
            W(" OVER (");
            if (o.Partitions.Count > 0) { W("PARTITION BY "); List(o.Partitions); }
            if (o.OrderByClause != null) { if (o.Partitions.Count > 0) W(" "); OrderBy(o.OrderByClause); }
            W(")");
        }

        // ---------- predicates ----------
        public void Bool(BooleanExpression b)
        {
            switch (b)
            {
                case BooleanBinaryExpression x:
                    Bool(x.FirstExpression); W(x.BinaryExpressionType == BooleanBinaryExpressionType.And ? " AND " : " OR "); Bool(x.SecondExpression); return;
                case BooleanNotExpression n: W("NOT "); Bool(n.Expression); return;
                case BooleanParenthesisExpression p: W("("); Bool(p.Expression); W(")"); return;
                case BooleanIsNullExpression n: E(n.Expression); W(n.IsNot ? " IS NOT NULL" : " IS NULL"); return;
                case BooleanComparisonExpression c:
                    {
                        string op = c.ComparisonType switch
                        {
                            BooleanComparisonType.Equals => " = ", BooleanComparisonType.GreaterThan => " > ", BooleanComparisonType.LessThan => " < ",
                            BooleanComparisonType.GreaterThanOrEqualTo => " >= ", BooleanComparisonType.LessThanOrEqualTo => " <= ",
                            BooleanComparisonType.NotLessThan => " >= ", BooleanComparisonType.NotGreaterThan => " <= ",
                            BooleanComparisonType.IsDistinctFrom => " IS DISTINCT FROM ", BooleanComparisonType.IsNotDistinctFrom => " IS NOT DISTINCT FROM ",
                            _ => " <> "
                        };
                        E(c.FirstExpression, !Plain(c.SecondExpression)); W(op); E(c.SecondExpression, !Plain(c.FirstExpression)); return;
                    }
                case BooleanTernaryExpression t:
                    E(t.FirstExpression, true); W(t.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween ? " NOT BETWEEN " : " BETWEEN ");
                    E(t.SecondExpression, !Plain(t.FirstExpression)); W(" AND "); E(t.ThirdExpression, !Plain(t.FirstExpression)); return;
                case InPredicate i:
                    // IN (SELECT @text ...), as Dapper writes an empty list: compare as text, as SQL Server converts implicitly
                    if (i.Subquery?.QueryExpression is QuerySpecification qs && qs.FromClause == null && qs.SelectElements.Count == 1 && qs.SelectElements[0] is SelectScalarExpression se && IsStr(se.Expression))
                    { W("CAST("); E(i.Expression); W(" AS text)"); }
                    else E(i.Expression, i.Subquery != null);
                    W(i.NotDefined ? " NOT IN (" : " IN (");
                    if (i.Subquery != null) Query(i.Subquery.QueryExpression);
                    else { bool f = true; foreach (var v in i.Values) { if (!f) W(", "); f = false; E(v, !Plain(i.Expression)); } }
                    W(")"); return;
                case LikePredicate l:
                    W(l.NotDefined ? "NOT (" : "(");
                    W("CAST("); E(l.FirstExpression); W(" AS text) COLLATE \"default\" ~* tds.like_re(");
                    E(l.SecondExpression, true); W(", ");
                    if (l.EscapeExpression != null) E(l.EscapeExpression, true); else W("NULL");
                    W("))"); return;
                case ExistsPredicate x: W("EXISTS ("); Query(x.Subquery.QueryExpression); W(")"); return;
                case SubqueryComparisonPredicate sc:
                    {
                        E(sc.Expression);
                        W(sc.ComparisonType switch
                        {
                            BooleanComparisonType.Equals => " = ", BooleanComparisonType.GreaterThan => " > ", BooleanComparisonType.LessThan => " < ",
                            BooleanComparisonType.GreaterThanOrEqualTo => " >= ", BooleanComparisonType.LessThanOrEqualTo => " <= ", _ => " <> "
                        });
                        W(sc.SubqueryComparisonPredicateType == SubqueryComparisonPredicateType.All ? "ALL (" : "ANY (");
                        Query(sc.Subquery.QueryExpression); W(")"); return;
                    }
            }
            throw new SqlErr(102, "Not supported by this SQL Server stand-in: " + b.GetType().Name);
        }

        // ---------- queries ----------
        public void SelectStatement(SelectStatement s, bool top)
        {
            Ctes(s.WithCtesAndXmlNamespaces);
            if (s.Into != null)
            {
                W("CREATE TABLE " + Table(s.Into) + " AS ");
                Query(s.QueryExpression); CurCmd = 0xC3; return;
            }
            if (top) TopNames = new Dictionary<string, string>();
            Query(s.QueryExpression, top);
        }
        public void Ctes(WithCtesAndXmlNamespaces w)
        {
            if (w == null || w.CommonTableExpressions.Count == 0) return;
            W("WITH RECURSIVE ");
            foreach (var c in w.CommonTableExpressions) Ctes_.Add(c.ExpressionName.Value);
            bool f = true;
            foreach (var c in w.CommonTableExpressions)
            {
                if (!f) W(", "); f = false;
                W(Q(c.ExpressionName.Value));
                if (c.Columns.Count > 0) W("(" + string.Join(", ", c.Columns.Select(x => Q(x.Value))) + ")");
                W(" AS ("); Query(c.QueryExpression); W(")");
            }
            W(" ");
        }

        public void Query(QueryExpression q, bool top = false)
        {
            switch (q)
            {
                case QuerySpecification s: Spec(s, top); return;
                case QueryParenthesisExpression p:
                    W("("); Query(p.QueryExpression, top); W(")"); Tail(p.OrderByClause, p.OffsetClause, null); return;
                case BinaryQueryExpression b:
                    W("("); Query(b.FirstQueryExpression, top); W(")");
                    W(b.BinaryQueryExpressionType == BinaryQueryExpressionType.Union ? " UNION " : b.BinaryQueryExpressionType == BinaryQueryExpressionType.Except ? " EXCEPT " : " INTERSECT ");
                    if (b.All) W("ALL ");
                    W("("); Query(b.SecondQueryExpression); W(")");
                    Tail(b.OrderByClause, b.OffsetClause, null); return;
            }
            throw new SqlErr(102, "Not supported by this SQL Server stand-in: " + q.GetType().Name);
        }

        void Spec(QuerySpecification s, bool top)
        {
            W("SELECT ");
            if (s.UniqueRowFilter == UniqueRowFilter.Distinct) W("DISTINCT ");
            bool first = true;
            foreach (var el in s.SelectElements)
            {
                if (!first) W(", "); first = false;
                switch (el)
                {
                    case SelectScalarExpression se:
                        E(se.Expression);
                        string alias = se.ColumnName?.Value;
                        if (alias != null) { W(" AS " + Q(alias)); if (top) TopNames[alias.ToLowerInvariant()] = alias; }
                        else if (se.Expression is ColumnReferenceExpression cr && cr.MultiPartIdentifier != null)
                        { var nm = cr.MultiPartIdentifier.Identifiers.Last().Value; if (top) TopNames[nm.ToLowerInvariant()] = nm; }
                        else if (!(se.Expression is ColumnReferenceExpression)) W(" AS \"?column?\"");  // SQL Server: no column name
                        break;
                    case SelectStarExpression st:
                        if (st.Qualifier != null) { Ident(st.Qualifier.Identifiers, st.Qualifier.Count); W("."); }
                        W("*"); break;
                    case SelectSetVariable sv:
                        E(sv.Expression); break;
                }
            }
            if (s.FromClause != null) { W(" FROM "); From(s.FromClause.TableReferences); }
            if (s.WhereClause != null) { W(" WHERE "); Bool(s.WhereClause.SearchCondition); }
            if (s.GroupByClause != null)
            {
                W(" GROUP BY ");
                bool f = true;
                foreach (var g in s.GroupByClause.GroupingSpecifications)
                {
                    if (!f) W(", "); f = false;
                    // Only plain expressions are accepted in GROUP BY. ROLLUP, CUBE and GROUPING
                    // SETS throw here, although SQL Server accepts them.
                    if (g is ExpressionGroupingSpecification eg) E(eg.Expression);
                    else throw new SqlErr(102, "Not supported: " + g.GetType().Name);
                }
            }
            if (s.HavingClause != null) { W(" HAVING "); Bool(s.HavingClause.SearchCondition); }
            Tail(s.OrderByClause, s.OffsetClause, s.TopRowFilter);
        }

        void Tail(OrderByClause ob, OffsetClause off, TopRowFilter top)
        {
            if (ob != null) { W(" "); OrderBy(ob); }
            // TOP ... PERCENT adds no limit at all, so every row is returned, whereas SQL Server
            // returns that percentage of the rows.
            if (top != null && !top.Percent)
            {
                if (top.WithTies) { W(" FETCH FIRST ("); E(top.Expression); W(") ROWS WITH TIES"); }
                else { W(" LIMIT "); E(top.Expression); }
            }
            if (off != null)
            {
                W(" OFFSET "); E(off.OffsetExpression);
                if (off.FetchExpression != null) { W(" LIMIT "); E(off.FetchExpression); }
            }
        }
        void OrderBy(OrderByClause ob)
        {
            W("ORDER BY ");
            bool f = true;
            foreach (var o in ob.OrderByElements)
            {
                if (!f) W(", "); f = false;
                E(o.Expression);
                W(o.SortOrder == SortOrder.Descending ? " DESC NULLS LAST" : " NULLS FIRST");
            }
        }

        public void From(IList<TableReference> refs)
        {
            bool f = true;
            foreach (var t in refs) { if (!f) W(", "); f = false; TRef(t); }
        }
        void TRef(TableReference t)
        {
            switch (t)
            {
                case NamedTableReference n:
                    W(Table(n.SchemaObject));
                    if (n.Alias != null) W(" AS " + Q(n.Alias.Value));
                    return;
                case VariableTableReference v:
                    W(TableVar(v.Variable.Name));
                    if (v.Alias != null) W(" AS " + Q(v.Alias.Value)); else W(" AS " + Q(v.Variable.Name));
                    return;
                case QueryDerivedTable d:
                    W("("); Query(d.QueryExpression); W(") AS " + Q(d.Alias.Value));
                    if (d.Columns.Count > 0) W("(" + string.Join(", ", d.Columns.Select(c => Q(c.Value))) + ")");
                    return;
                case InlineDerivedTable v:
                    W("(VALUES ");
                    for (int i = 0; i < v.RowValues.Count; i++)
                    {
                        if (i > 0) W(", ");
                        W("("); bool f = true; foreach (var c in v.RowValues[i].ColumnValues) { if (!f) W(", "); f = false; E(c); } W(")");
                    }
                    W(") AS " + Q(v.Alias.Value));
                    if (v.Columns.Count > 0) W("(" + string.Join(", ", v.Columns.Select(c => Q(c.Value))) + ")");
                    return;
                case QualifiedJoin j:
                    TRef(j.FirstTableReference);
                    W(j.QualifiedJoinType switch { QualifiedJoinType.LeftOuter => " LEFT JOIN ", QualifiedJoinType.RightOuter => " RIGHT JOIN ", QualifiedJoinType.FullOuter => " FULL JOIN ", _ => " JOIN " });
                    TRef(j.SecondTableReference); W(" ON "); Bool(j.SearchCondition);
                    return;
                case UnqualifiedJoin u:
                    TRef(u.FirstTableReference);
                    W(u.UnqualifiedJoinType switch { UnqualifiedJoinType.CrossApply => " CROSS JOIN LATERAL ", UnqualifiedJoinType.OuterApply => " LEFT JOIN LATERAL ", _ => " CROSS JOIN " });
                    TRef(u.SecondTableReference);
                    if (u.UnqualifiedJoinType == UnqualifiedJoinType.OuterApply) W(" ON true");
                    return;
                case JoinParenthesisTableReference p: W("("); TRef(p.Join); W(")"); return;
            }
            throw new SqlErr(102, "Not supported by this SQL Server stand-in: " + t.GetType().Name);
        }
        public string TableVar(string name)
        {
            var v = Find(name);
            if (v.TempTable == null) throw new SqlErr(1087, $"Must declare the table variable \"{name}\".");
            return "pg_temp." + Q(v.TempTable);
        }

        // ---------- data modification ----------
        (string sql, string schema, string table, string alias) Target(TableReference t, FromClause from)
        {
            if (t is VariableTableReference v) return (TableVar(v.Variable.Name), "pg_temp", Find(v.Variable.Name).TempTable, null);
            var n = (NamedTableReference)t;
            if (from != null && n.SchemaObject.SchemaIdentifier == null)
            {   // UPDATE a SET ... FROM X a: the target is the alias of a table in FROM
                var hit = Named(from.TableReferences).FirstOrDefault(x => x.Alias != null && x.Alias.Value.Equals(n.SchemaObject.BaseIdentifier.Value, OIC));
                if (hit != null) { var tp = TableParts(hit.SchemaObject); return (Table(hit.SchemaObject), tp.schema, tp.table, hit.Alias.Value); }
                hit = Named(from.TableReferences).FirstOrDefault(x => x.Alias == null && x.SchemaObject.BaseIdentifier.Value.Equals(n.SchemaObject.BaseIdentifier.Value, OIC));
                if (hit != null) { var tp = TableParts(hit.SchemaObject); return (Table(hit.SchemaObject), tp.schema, tp.table, tp.table); }
            }
            var p = TableParts(n.SchemaObject);
            return (Table(n.SchemaObject), p.schema, p.table, n.Alias?.Value);
        }
        static IEnumerable<NamedTableReference> Named(IEnumerable<TableReference> refs)
        {
            foreach (var r in refs)
                switch (r)
                {
                    case NamedTableReference n: yield return n; break;
                    case JoinTableReference j: foreach (var x in Named(new[] { j.FirstTableReference, j.SecondTableReference })) yield return x; break;
                    case JoinParenthesisTableReference p: foreach (var x in Named(new[] { p.Join })) yield return x; break;
                }
        }

        void Returning(OutputClause o, OutputIntoClause oi, string qualifier)
        {
            var cols = o?.SelectColumns ?? oi?.SelectColumns;
            if (cols == null) return;
            W(" RETURNING ");
            var old = DropQualifier; DropQualifier = qualifier;
            bool f = true;
            foreach (var el in cols)
            {
                if (!f) W(", "); f = false;
                if (el is SelectScalarExpression se)
                {
                    E(se.Expression);
                    var alias = se.ColumnName?.Value ?? (se.Expression as ColumnReferenceExpression)?.MultiPartIdentifier?.Identifiers.Last().Value;
                    if (alias != null) { W(" AS " + Q(alias)); if (TopNames != null) TopNames[alias.ToLowerInvariant()] = alias; }
                }
                else W("*");
            }
            DropQualifier = old;
        }
        // OUTPUT ... INTO target: wrap the statement in a data-modifying CTE
        void IntoWrap(OutputIntoClause oi, Action body)
        {
            if (oi == null) { body(); return; }
            W("WITH \"__out\" AS ("); body(); W(") INSERT INTO ");
            if (oi.IntoTable is VariableTableReference v) W(TableVar(v.Variable.Name)); else W(Table(((NamedTableReference)oi.IntoTable).SchemaObject));
            if (oi.IntoTableColumns.Count > 0) W("(" + string.Join(", ", oi.IntoTableColumns.Select(c => Q(c.MultiPartIdentifier.Identifiers.Last().Value))) + ")");
            W(" SELECT * FROM \"__out\"");
        }

        public void Insert(InsertSpecification s, string identityCol)
        {
            CurCmd = 0xC3;
            var t = Target(s.Target, null);
            IntoWrap(s.OutputIntoClause, () =>
            {
                W("INSERT INTO " + t.sql);
                if (s.Columns.Count > 0) W(" (" + string.Join(", ", s.Columns.Select(c => Q(c.MultiPartIdentifier.Identifiers.Last().Value))) + ")");
                switch (s.InsertSource)
                {
                    case ValuesInsertSource v when v.IsDefaultValues: W(" DEFAULT VALUES"); break;
                    case ValuesInsertSource v:
                        W(" VALUES ");
                        for (int i = 0; i < v.RowValues.Count; i++)
                        {
                            if (i > 0) W(", ");
                            W("("); bool f = true; foreach (var c in v.RowValues[i].ColumnValues) { if (!f) W(", "); f = false; E(c, true); } W(")");
                        }
                        break;
                    case SelectInsertSource q: W(" "); Query(q.Select); break;
                    default: throw new SqlErr(102, "INSERT ... EXEC is not supported by this SQL Server stand-in.");
                }
                Returning(s.OutputClause, s.OutputIntoClause, "");
                if (identityCol != null && s.OutputIntoClause == null)
                {
                    W(s.OutputClause == null ? " RETURNING " : ", "); W(Q(identityCol)); ExtraIdCol = true;
                }
            });
        }

        string TopWhere(TopRowFilter top, string table, string alias, FromClause from, WhereClause where)
        {
            // UPDATE/DELETE TOP (n): restrict by ctid of the first n matching rows
            var sub = new Tx(S) { Pseudo = Pseudo };
            sub.Args.AddRange(Args);
            sub.W("ctid = ANY(ARRAY(SELECT " + (alias != null ? Q(alias) + "." : "") + "ctid FROM ");
            if (from != null) sub.From(from.TableReferences); else sub.W(table + (alias != null ? " AS " + Q(alias) : ""));
            if (where != null) { sub.W(" WHERE "); sub.Bool(where.SearchCondition); }
            // SKIP LOCKED passes over rows that other transactions hold locked, so UPDATE or
            // DELETE TOP (n) can touch different rows than SQL Server, which waits for those locks
            // unless the READPAST hint is given.
            sub.W(" LIMIT "); sub.E(top.Expression); sub.W(" FOR UPDATE SKIP LOCKED))");
            Args.Clear(); Args.AddRange(sub.Args);
            return sub.ToString();
        }

        // UPDATE/DELETE ... FROM: the target's own table reference is taken out of an all-inner join list (its ON
        // conditions go to WHERE); other FROM shapes are joined back to the target by ctid.
        (bool join, List<TableReference> rest, List<BooleanExpression> conds) SplitFrom(FromClause from, (string sql, string schema, string table, string alias) t)
        {
            if (from == null) return (false, null, null);
            var flat = new List<TableReference>(); var conds = new List<BooleanExpression>();
            bool ok = true;
            void Walk(TableReference r)
            {
                switch (r)
                {
                    case QualifiedJoin q when q.QualifiedJoinType == QualifiedJoinType.Inner: Walk(q.FirstTableReference); Walk(q.SecondTableReference); conds.Add(q.SearchCondition); break;
                    case UnqualifiedJoin u when u.UnqualifiedJoinType == UnqualifiedJoinType.CrossJoin: Walk(u.FirstTableReference); Walk(u.SecondTableReference); break;
                    case JoinParenthesisTableReference p: Walk(p.Join); break;
                    case JoinTableReference _: ok = false; break;
                    default: flat.Add(r); break;
                }
            }
            foreach (var r in from.TableReferences) Walk(r);
            var me = flat.OfType<NamedTableReference>().FirstOrDefault(n => Table(n.SchemaObject) == t.sql && (n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value).Equals(t.alias ?? t.table, OIC));
            if (!ok || me == null) return (true, null, null);
            flat.Remove(me);
            return (false, flat, conds);
        }

        public void Update(UpdateSpecification s)
        {
            CurCmd = 0xC5;
            var t = Target(s.Target, s.FromClause);
            var (join, rest, jconds) = SplitFrom(s.FromClause, t);
            IntoWrap(s.OutputIntoClause, () =>
            {
                string me = join ? "\"__t\"" : t.alias != null ? Q(t.alias) : null;
                W("UPDATE " + t.sql + (me != null ? " AS " + me : "") + " SET ");
                bool f = true;
                foreach (var sc in s.SetClauses)
                {
                    if (!f) W(", "); f = false;
                    // Only SET column = value is translated. SET @variable = ... and SET @variable
                    // = column = ..., which SQL Server allows in UPDATE, both throw here.
                    if (sc is AssignmentSetClause a && a.Column != null && a.Variable == null)
                    {
                        var col = Q(a.Column.MultiPartIdentifier.Identifiers.Last().Value);
                        W(col + " = ");
                        if (a.AssignmentKind != AssignmentKind.Equals) { W((me != null ? me + "." : "") + col + (a.AssignmentKind switch { AssignmentKind.AddEquals => " + ", AssignmentKind.SubtractEquals => " - ", AssignmentKind.MultiplyEquals => " * ", _ => " / " })); }
                        E(a.NewValue, a.AssignmentKind == AssignmentKind.Equals);
                    }
                    else throw new SqlErr(102, "This form of UPDATE ... SET is not supported by this SQL Server stand-in.");
                }
                var conds = new List<Action>();
                if (join) { W(" FROM "); From(s.FromClause.TableReferences); conds.Add(() => W("\"__t\".ctid = " + Q(t.alias) + ".ctid")); }
                if (rest?.Count > 0) { W(" FROM "); From(rest); }
                if (jconds != null) foreach (var jc in jconds) conds.Add(() => Bool(jc));
                if (s.TopRowFilter != null) { var tw = TopWhere(s.TopRowFilter, t.sql, t.alias, s.FromClause, s.WhereClause); conds.Add(() => W((me ?? t.sql) + "." + tw)); }
                else if (s.WhereClause != null) conds.Add(() => Bool(s.WhereClause.SearchCondition));
                Where(conds);
                Returning(s.OutputClause, s.OutputIntoClause, me ?? "");
            });
        }
        void Where(List<Action> conds)
        {
            for (int i = 0; i < conds.Count; i++) { W(i == 0 ? " WHERE (" : " AND ("); conds[i](); W(")"); }
        }

        public void Delete(DeleteSpecification s)
        {
            CurCmd = 0xC4;
            var t = Target(s.Target, s.FromClause);
            var (join, rest, jconds) = SplitFrom(s.FromClause, t);
            IntoWrap(s.OutputIntoClause, () =>
            {
                string me = join ? "\"__t\"" : t.alias != null ? Q(t.alias) : null;
                W("DELETE FROM " + t.sql + (me != null ? " AS " + me : ""));
                var conds = new List<Action>();
                if (join) { W(" USING "); From(s.FromClause.TableReferences); conds.Add(() => W("\"__t\".ctid = " + Q(t.alias) + ".ctid")); }
                if (rest?.Count > 0) { W(" USING "); From(rest); }
                if (jconds != null) foreach (var jc in jconds) conds.Add(() => Bool(jc));
                if (s.TopRowFilter != null) { var tw = TopWhere(s.TopRowFilter, t.sql, t.alias, s.FromClause, s.WhereClause); conds.Add(() => W((me ?? t.sql) + "." + tw)); }
                else if (s.WhereClause != null) conds.Add(() => Bool(s.WhereClause.SearchCondition));
                Where(conds);
                Returning(s.OutputClause, s.OutputIntoClause, me ?? "");
            });
        }

        public void Merge(MergeSpecification s)
        {
            CurCmd = 0x117;
            var t = Target(s.Target, null);
            var alias = s.TableAlias?.Value ?? t.alias ?? t.table;
            W("MERGE INTO " + t.sql + " AS " + Q(alias) + " USING ");
            TRef(s.TableReference);
            W(" ON "); Bool(s.SearchCondition);
            foreach (var ac in s.ActionClauses)
            {
                W(ac.Condition == MergeCondition.Matched ? " WHEN MATCHED" : ac.Condition == MergeCondition.NotMatchedBySource
                    ? throw new SqlErr(102, "WHEN NOT MATCHED BY SOURCE is not supported by this SQL Server stand-in.") : " WHEN NOT MATCHED");
                if (ac.SearchCondition != null) { W(" AND "); Bool(ac.SearchCondition); }
                W(" THEN ");
                switch (ac.Action)
                {
                    case UpdateMergeAction u:
                        W("UPDATE SET ");
                        bool f = true;
                        foreach (AssignmentSetClause a in u.SetClauses) { if (!f) W(", "); f = false; W(Q(a.Column.MultiPartIdentifier.Identifiers.Last().Value) + " = "); E(a.NewValue, true); }
                        break;
                    case DeleteMergeAction _: W("DELETE"); break;
                    case InsertMergeAction i:
                        W("INSERT");
                        if (i.Columns.Count > 0) W(" (" + string.Join(", ", i.Columns.Select(c => Q(c.MultiPartIdentifier.Identifiers.Last().Value))) + ")");
                        if (i.Source.IsDefaultValues) W(" DEFAULT VALUES");
                        else { W(" VALUES ("); bool g = true; foreach (var c in i.Source.RowValues[0].ColumnValues) { if (!g) W(", "); g = false; E(c, true); } W(")"); }
                        break;
                }
            }
            if (s.OutputClause != null || s.OutputIntoClause != null) throw new SqlErr(102, "MERGE ... OUTPUT is not supported by this SQL Server stand-in.");
        }
    }
}

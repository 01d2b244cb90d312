// Stands in for SQL Server's batch and stored-procedure execution: a small interpreter over ScriptDom's tree
// (DECLARE, SET, IF, WHILE, BEGIN..END, TRY..CATCH, RETURN, PRINT, RAISERROR, THROW, EXEC, transactions),
// each data statement translated by Tx and run on PostgreSQL.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStub
{
    enum Flow { Next, Break, Continue, Return }

    partial class Session
    {
        const ushort MORE = 1, ERROR = 2, COUNT = 0x10;
        static readonly ConcurrentDictionary<string, TSqlScript> parsed = new ConcurrentDictionary<string, TSqlScript>();
        string sqlText;          // text of the batch whose fragments are running (for CREATE PROCEDURE bodies)
        int tryDepth, tvCount;
        int returnValue;
        List<string> tableVars = new List<string>();

        public static TSqlScript Parse(string sql)
        {
            if (parsed.TryGetValue(sql, out var s)) return s;
            var p = new TSql160Parser(true);
            var script = (TSqlScript)p.Parse(new StringReader(sql), out var errors);
            if (errors.Count > 0)
            {
                var e = errors[0];
                throw new SqlErr(102, $"Incorrect syntax near line {e.Line}: {e.Message}", 15) { AbortBatch = true };
            }
            if (sql.Length < 20000) { if (parsed.Count > 5000) parsed.Clear(); parsed[sql] = script; }
            return script;
        }

        void Done(ushort status, int cmd, long count) => Out.Done((ushort)(status | MORE), cmd, count, ProcDepth > 0 ? (byte)0xFF : (byte)0xFD);
        void DoneCount(int cmd, long count) => Done(NoCount ? (ushort)0 : COUNT, cmd, count);

        // A client's SQL batch (or the text of sp_executesql with its parameters)
        public void Batch(string sql, Dictionary<string, Var> vars = null, bool nested = false)
        {
            var saved = frame; var savedText = sqlText; var savedTv = tableVars;
            frame = vars ?? new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
            tableVars = new List<string>();
            sqlText = sql;
            try
            {
                var script = Parse(sql);
                foreach (var b in script.Batches)
                    if (RunList(b.Statements, true) == Flow.Return) break;
            }
            catch (SqlErr e) when (!nested) { Fail(e); }
            catch (Exception e) when (!nested && e is Npgsql.NpgsqlException || e is InvalidCastException || e is FormatException || e is OverflowException || e is NullReferenceException || e is ArgumentException || e is InvalidOperationException || e is IndexOutOfRangeException)
            {
                TdsConn.Log("internal error: " + e);
                Fail(new SqlErr(50000, "SQL Server stand-in: " + e.Message));
            }
            finally
            {
                foreach (var t in tableVars) try { PgExec("DROP TABLE IF EXISTS pg_temp." + Tx.Q(t)); } catch { }
                frame = saved; sqlText = savedText; tableVars = savedTv;
            }
        }

        void Fail(SqlErr e)
        {
            LastErr = e;
            if ((XactAbort || e.Number == 1205) && TranCount > 0 && !ScriptMode) { try { Rollback(); } catch { } }
            Out.Error(e);
            Done(ERROR, 0, 0);
        }

        static bool StatementLevel(SqlErr e) => e.Number is 2627 or 2601 or 547 or 515 or 8152 or 8134 or 1222 or 50000 && !e.AbortBatch;

        Flow RunList(IList<TSqlStatement> list, bool top = false)
        {
            foreach (var st in list)
            {
                Flow f;
                try { f = Exec(st); }
                catch (SqlErr e) when (tryDepth == 0 && !XactAbort && StatementLevel(e) && !ScriptMode)
                {
                    Fail(e); f = Flow.Next;
                }
                if (f != Flow.Next) return f;
            }
            return Flow.Next;
        }

        Flow Exec(TSqlStatement st)
        {
            switch (st)
            {
                case SelectStatement s: Select(s); return Flow.Next;
                case InsertStatement i: Dml(i.InsertSpecification, i.WithCtesAndXmlNamespaces); return Flow.Next;
                case UpdateStatement u: Dml(u.UpdateSpecification, u.WithCtesAndXmlNamespaces); return Flow.Next;
                case DeleteStatement d: Dml(d.DeleteSpecification, d.WithCtesAndXmlNamespaces); return Flow.Next;
                case MergeStatement m: Dml(m.MergeSpecification, m.WithCtesAndXmlNamespaces); return Flow.Next;
                case DeclareVariableStatement d:
                    foreach (var el in d.Declarations)
                    {
                        var v = Var.Of(el.VariableName.Value, Tx.PgType(el.DataType), null);
                        frame[v.Name] = v;
                        if (el.Value != null) v.Value = Eval(el.Value, v);
                    }
                    return Flow.Next;
                case DeclareTableVariableStatement dt:
                    {
                        // Table variables become PostgreSQL temp tables, whose rows are undone by
                        // a transaction rollback; in SQL Server a table variable keeps its rows
                        // across ROLLBACK.
                        var name = "tv_" + Spid + "_" + (++tvCount);
                        PgExec("DROP TABLE IF EXISTS pg_temp." + Tx.Q(name) + "; CREATE TEMP TABLE " + Tx.Q(name) + " (" + ColumnList(dt.Body.Definition, null, null, new List<string>()) + ")");
                        tableVars.Add(name);
                        frame[dt.Body.VariableName.Value] = new Var { Name = dt.Body.VariableName.Value, Type = "table", TempTable = name };
                        return Flow.Next;
                    }
                case SetVariableStatement sv:
                    {
                        var v = FindVar(sv.Variable.Name) ?? throw new SqlErr(137, $"Must declare the scalar variable \"{sv.Variable.Name}\".");
                        ScalarExpression e = sv.Expression;
                        if (sv.AssignmentKind != AssignmentKind.Equals)
                            e = new BinaryExpression
                            {
                                FirstExpression = sv.Variable, SecondExpression = new ParenthesisExpression { Expression = e },
                                BinaryExpressionType = sv.AssignmentKind switch { AssignmentKind.AddEquals => BinaryExpressionType.Add, AssignmentKind.SubtractEquals => BinaryExpressionType.Subtract, AssignmentKind.MultiplyEquals => BinaryExpressionType.Multiply, _ => BinaryExpressionType.Divide }
                            };
                        v.Value = Eval(e, v);
                        return Flow.Next;
                    }
                case IfStatement i:
                    if (Cond(i.Predicate)) return Exec(i.ThenStatement);
                    return i.ElseStatement != null ? Exec(i.ElseStatement) : Flow.Next;
                case WhileStatement w:
                    while (Cond(w.Predicate))
                    {
                        var f = Exec(w.Statement);
                        if (f == Flow.Break) break;
                        if (f == Flow.Return) return f;
                    }
                    return Flow.Next;
                case BeginEndBlockStatement b: return RunList(b.StatementList.Statements);
                case TryCatchStatement t:
                    {
                        tryDepth++;
                        try { return RunList(t.TryStatements.Statements); }
                        catch (SqlErr e) when (!e.AbortBatch || e.Number != 102)
                        {
                            LastErr = e;
                            tryDepth--;
                            try { return RunList(t.CatchStatements.Statements); } finally { tryDepth++; }
                        }
                        finally { tryDepth--; }
                    }
                case ReturnStatement r:
                    returnValue = r.Expression == null ? 0 : Convert.ToInt32(Eval(r.Expression, Var.Of("@r", "integer", null)) ?? 0);
                    return Flow.Return;
                case BreakStatement _: return Flow.Break;
                case ContinueStatement _: return Flow.Continue;
                case PrintStatement p: Out.Info(Convert.ToString(Eval(p.Expression, Var.Of("@m", "text", null)))); return Flow.Next;
                case RaiseErrorStatement re:
                    {
                        var msg = Convert.ToString(Eval(re.FirstParameter, Var.Of("@m", "text", null)));
                        var sev = Convert.ToInt32(Eval(re.SecondParameter, Var.Of("@s", "integer", null)));
                        var args = re.OptionalParameters.Select(x => Eval(x, null)).ToList();
                        int k = 0;
                        // Each format specification is replaced by the next argument's plain
                        // string form, ignoring width, precision, flags and the hex forms %x and
                        // %X, which SQL Server honors; a numeric first parameter is used as the
                        // message text rather than looked up as a message id.
                        msg = System.Text.RegularExpressions.Regex.Replace(msg, "%[-+ 0#]*\\d*[sdiuxX]", m => k < args.Count ? Convert.ToString(args[k++]) : m.Value);
                        if (sev < 11) { Out.Info(msg); return Flow.Next; }
                        // Every RAISERROR error gets number 50000 and at most severity 18, and the
                        // state argument is not read; SQL Server keeps the given severity, needs
                        // WITH LOG above 18 and ends the connection at 20 or more.
                        throw new SqlErr(50000, msg, (byte)Math.Min(sev, 18));
                    }
                case ThrowStatement th:
                    // A bare THROW rethrows the last error the session recorded, whether or not it
                    // runs in a CATCH block; SQL Server allows it only inside CATCH.
                    if (th.ErrorNumber == null) throw LastErr ?? new SqlErr(10704, "To rethrow an error, a THROW statement must be used inside a CATCH block.");
                    throw new SqlErr(Convert.ToInt32(Eval(th.ErrorNumber, null)), Convert.ToString(Eval(th.Message, null))) { AbortBatch = true };
                case ExecuteStatement ex: ExecStatement(ex.ExecuteSpecification); return Flow.Next;
                case BeginTransactionStatement _: Begin(); return Flow.Next;
                case CommitTransactionStatement _: Commit(); return Flow.Next;
                case RollbackTransactionStatement rb:
                    Rollback(rb.Name != null && TranCount > 0 ? rb.Name.Value : null); return Flow.Next;
                case SaveTransactionStatement sv2: Save(sv2.Name.Value); return Flow.Next;
                case UseStatement u: UseDb(u.DatabaseName.Value, true); return Flow.Next;
                // Of the ON/OFF options only NOCOUNT and XACT_ABORT are kept; others such as
                // ANSI_NULLS or QUOTED_IDENTIFIER are accepted and ignored, where SQL Server
                // applies them.
                case PredicateSetStatement ps:
                    if ((ps.Options & SetOptions.NoCount) != 0) NoCount = ps.IsOn;
                    if ((ps.Options & SetOptions.XactAbort) != 0) XactAbort = ps.IsOn;
                    return Flow.Next;
                case SetIdentityInsertStatement ii:
                    // SET IDENTITY_INSERT ON has no effect, since explicit identity values are
                    // always accepted here; OFF only moves the identity sequence past the table's
                    // largest value, and SQL Server's one-table-per-session limit is not kept.
                    if (!ii.IsOn) { var tx = new Tx(this); ResyncIdentity(tx.Table(ii.Table)); }
                    return Flow.Next;
                case GoToStatement _: case LabelStatement _:
                    throw new SqlErr(102, "GOTO is not supported by this SQL Server stand-in.");
            }
            if (Ddl(st)) return Flow.Next;
            // Statements whose ScriptDom type starts with Set, such as SET TRANSACTION ISOLATION
            // LEVEL, and DBCC and CHECKPOINT succeed with no effect, where SQL Server changes
            // session behavior or runs the command.
            if (st.GetType().Name.StartsWith("Set") || st is DbccStatement || st is CheckpointStatement) return Flow.Next;   // session options
            throw new SqlErr(102, "Statement not supported by this SQL Server stand-in: " + st.GetType().Name);
        }

        public void ResyncIdentity(string table)
        {
            try
            {
                var col = Scalar("SELECT attname FROM pg_attribute WHERE attrelid = $1::regclass AND attidentity <> '' AND NOT attisdropped LIMIT 1", table) as string;
                if (col != null)
                    PgExec($"SELECT setval(pg_get_serial_sequence({Tx.Lit(table)}, {Tx.Lit(col)}), GREATEST((SELECT max({Tx.Q(col)}) FROM {table}), 1), (SELECT max({Tx.Q(col)}) IS NOT NULL FROM {table}))");
            }
            catch (Npgsql.PostgresException) { }
        }

        // ---------- expressions evaluated by PostgreSQL ----------
        object Eval(ScalarExpression e, Var target)
        {
            object val;
            switch (e)
            {
                case NullLiteral _: return null;
                case VariableReference v when target != null && FindVar(v.Name) is Var src && src.Type == target.Type: return src.Value;
                case IntegerLiteral i when target == null || target.Type is "int" or "bigint" or "smallint":
                    val = long.Parse(i.Value); return target == null ? (object)(int)(long)val : Coerce(val, target);
                case StringLiteral s when target == null || target.IsString: return s.Value;
            }
            var tx = new Tx(this);
            tx.B.Append("SELECT ");
            if (target == null) tx.E(e);
            else if (target.Db == NpgsqlTypes.NpgsqlDbType.Boolean) { tx.B.Append("tds.tobit("); tx.E(e); tx.B.Append(")"); }
            else { tx.B.Append("CAST("); tx.E(e); tx.B.Append(" AS " + target.PgType + ")"); }
            var rs = Run(tx.ToString(), tx.Args);
            return rs.Rows.Count == 0 ? null : rs.Rows[0][0];
        }
        static object Coerce(object val, Var v)
        {
            if (val == null || v == null) return val;
            try
            {
                switch (v.Db)
                {
                    case NpgsqlTypes.NpgsqlDbType.Integer: return Convert.ToInt32(val);
                    case NpgsqlTypes.NpgsqlDbType.Bigint: return Convert.ToInt64(val);
                    case NpgsqlTypes.NpgsqlDbType.Smallint: return Convert.ToInt16(val);
                    case NpgsqlTypes.NpgsqlDbType.Numeric: return Convert.ToDecimal(val);
                    case NpgsqlTypes.NpgsqlDbType.Double: return Convert.ToDouble(val);
                    case NpgsqlTypes.NpgsqlDbType.Boolean: return val is bool ? val : Convert.ToInt64(val) != 0;
                    case NpgsqlTypes.NpgsqlDbType.Unknown: return val is bool b ? (b ? "1" : "0") : val is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss.fff") : Convert.ToString(val, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch (FormatException) { throw new SqlErr(245, $"Conversion failed when converting the value '{val}' to data type {v.Type}."); }
            return val;
        }
        bool Cond(BooleanExpression b)
        {
            var tx = new Tx(this);
            tx.B.Append("SELECT CASE WHEN ");
            tx.Bool(b);
            tx.B.Append(" THEN 1 ELSE 0 END");
            var rs = Run(tx.ToString(), tx.Args);
            return Convert.ToInt32(rs.Rows[0][0]) == 1;
        }

        // ---------- SELECT and data modification ----------
        void Select(SelectStatement s)
        {
            var q = s.QueryExpression as QuerySpecification;
            var assign = q?.SelectElements.OfType<SelectSetVariable>().ToList();
            bool isAssign = assign != null && assign.Count > 0;
            var tx = new Tx(this);
            tx.SelectStatement(s, !isAssign);
            var rs = Run(tx.ToString(), tx.Args);
            if (isAssign)
            {
                foreach (var row in rs.Rows)   // SELECT @v = x assigns from each row in turn, the last one wins; @v += x accumulates
                    for (int i = 0; i < assign.Count; i++)
                    {
                        var v = FindVar(assign[i].Variable.Name) ?? throw new SqlErr(137, $"Must declare the scalar variable \"{assign[i].Variable.Name}\".");
                        var val = row[i];
                        if (assign[i].AssignmentKind == AssignmentKind.AddEquals)
                            val = v.Value == null || val == null ? null : v.IsString ? Convert.ToString(v.Value) + Convert.ToString(val) : (object)(Convert.ToDecimal(v.Value) + Convert.ToDecimal(val));
                        v.Value = Coerce(val, v);
                    }
                RowCount = rs.Rows.Count;
                return;
            }
            if (s.Into != null) { RowCount = rs.Affected; DoneCount(0xC3, rs.Affected); return; }
            foreach (var c in rs.Cols) if (tx.TopNames != null && tx.TopNames.TryGetValue(c.Name.ToLowerInvariant(), out var nm)) c.Name = nm;
            Out.Rows(rs);
            RowCount = rs.Rows.Count;
            DoneCount(0xC1, rs.Rows.Count);
        }

        void Dml(DataModificationSpecification spec, WithCtesAndXmlNamespaces ctes)
        {
            var tx = new Tx(this);
            if (spec.OutputClause != null) tx.TopNames = new Dictionary<string, string>();
            tx.Ctes(ctes);
            switch (spec)
            {
                case InsertSpecification ins:
                    string idcol = null;
                    if (ins.Target is NamedTableReference n) { var (sc, tb) = tx.TableParts(n.SchemaObject); idcol = Catalog.Table(this, sc, tb)?.Identity; }
                    tx.Insert(ins, idcol); break;
                case UpdateSpecification u: tx.Update(u); break;
                case DeleteSpecification d: tx.Delete(d); break;
                case MergeSpecification m: tx.Merge(m); break;
            }
            var rs = Run(tx.ToString(), tx.Args);
            if (tx.ExtraIdCol)
            {
                if (rs.Rows.Count > 0) ScopeIdentity = rs.Rows[rs.Rows.Count - 1][rs.Cols.Count - 1];
                rs.Cols.RemoveAt(rs.Cols.Count - 1);
                foreach (var r in rs.Rows.ToList()) rs.Rows[rs.Rows.IndexOf(r)] = r.Take(rs.Cols.Count).ToArray();
            }
            RowCount = rs.Affected;
            if (spec.OutputClause != null)
            {
                foreach (var c in rs.Cols) if (tx.TopNames.TryGetValue(c.Name.ToLowerInvariant(), out var nm)) c.Name = nm;
                Out.Rows(rs);
            }
            DoneCount(tx.CurCmd, rs.Affected);
        }

        // ---------- EXEC ----------
        public class Arg { public string Name; public object Value; public Var Source; public bool Output; }

        void ExecStatement(ExecuteSpecification spec)
        {
            if (spec.ExecutableEntity is ExecutableStringList sl)
            {
                var text = string.Concat(sl.Strings.Select(x => Convert.ToString(Eval(x, Var.Of("@s", "text", null)))));
                ProcDepth++;
                var savedRet = returnValue;
                try { Batch(text, null, true); } finally { ProcDepth--; returnValue = savedRet; }
                return;
            }
            var pr = (ExecutableProcedureReference)spec.ExecutableEntity;
            SchemaObjectName name = pr.ProcedureReference.ProcedureReference?.Name;
            string procName = name?.BaseIdentifier.Value ?? Convert.ToString(FindVar(pr.ProcedureReference.ProcedureVariable.Name)?.Value);
            var args = pr.Parameters.Select(p => new Arg
            {
                Name = p.Variable?.Name,
                Output = p.IsOutput,
                Source = p.IsOutput && p.ParameterValue is VariableReference vr ? FindVar(vr.Name) : null,
                Value = p.ParameterValue is DefaultLiteral ? DBNull.Value : p.ParameterValue is VariableReference vr2 && FindVar(vr2.Name) is Var vv ? vv.Value : Eval(p.ParameterValue, null)
            }).ToList();
            var tx = new Tx(this);
            var schema = name == null ? Db.ToLowerInvariant() : tx.SchemaOf(name.DatabaseIdentifier?.Value, name.SchemaIdentifier?.Value);
            var ret = CallProc(schema, procName, args);
            if (spec.Variable != null) { var v = FindVar(spec.Variable.Name); if (v != null) v.Value = Coerce(ret, v); }
        }

        static readonly ConcurrentDictionary<string, ProcedureStatementBody> procCache = new ConcurrentDictionary<string, ProcedureStatementBody>();
        public static void ForgetProcs() => procCache.Clear();

        public int CallProc(string schema, string name, List<Arg> args)
        {
            // Only these five system procedures are built in, matched by name whatever schema is
            // given; any other name, including other sp_ procedures, is looked up among stored
            // T-SQL procedures and fails with 2812 if absent.
            switch (name.ToLowerInvariant())
            {
                case "sp_executesql": return ExecuteSql(args);
                case "sp_getapplock": return AppLock(args, true);
                case "sp_releaseapplock": return AppLock(args, false);
                case "sp_reset_connection": Reset(); return 0;
                case "sp_rename": return Rename(args);
            }
            var key = schema + "." + name.ToLowerInvariant();
            if (!procCache.TryGetValue(key, out var proc))
            {
                var src = Scalar("SELECT src FROM tds.procs WHERE schema_name = $1 AND name = $2", schema, name.ToLowerInvariant()) as string;
                if (src == null) throw new SqlErr(2812, $"Could not find stored procedure '{name}'.") { AbortBatch = true };
                proc = Parse(src).Batches[0].Statements.OfType<ProcedureStatementBody>().First();
                procCache[key] = proc;
            }
            var nf = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
            var outs = new List<(Var, Arg)>();
            for (int i = 0; i < proc.Parameters.Count; i++)
            {
                var p = proc.Parameters[i];
                var v = Var.Of(p.VariableName.Value, Tx.PgType(p.DataType), null);
                var a = args.FirstOrDefault(x => x.Name != null && x.Name.Equals(p.VariableName.Value, StringComparison.OrdinalIgnoreCase))
                        ?? (i < args.Count && args[i].Name == null ? args[i] : null);
                if (a != null && !(a.Value is DBNull)) v.Value = Coerce(a.Value, v);
                else if (p.Value != null) v.Value = Eval(p.Value, v);
                else if (a == null && p.Modifier != ParameterModifier.Output)
                    throw new SqlErr(201, $"Procedure or function '{name}' expects parameter '{p.VariableName.Value}', which was not supplied.");
                nf[v.Name] = v;
                if (a != null && a.Output) outs.Add((v, a));
            }
            var saved = (frame, Db, NoCount, XactAbort, sqlText, tableVars, returnValue);
            var pdb = Db;
            frame = nf; sqlText = null; tableVars = new List<string>(); returnValue = 0;
            var procDb = schema.Split(new[] { "__" }, StringSplitOptions.None)[0];
            if (!procDb.Equals(Db, StringComparison.OrdinalIgnoreCase)) { Db = procDb; PgExec($"SET tds.db = {Tx.Lit(procDb)}"); }
            ProcDepth++;
            try
            {
                RunList(proc.StatementList?.Statements ?? new List<TSqlStatement>());
                foreach (var (v, a) in outs) { a.Value = v.Value; if (a.Source != null) a.Source.Value = Coerce(v.Value, a.Source); }
                return returnValue;
            }
            finally
            {
                ProcDepth--;
                foreach (var t in tableVars) try { PgExec("DROP TABLE IF EXISTS pg_temp." + Tx.Q(t)); } catch { }
                if (!saved.Db.Equals(Db, StringComparison.OrdinalIgnoreCase)) PgExec($"SET tds.db = {Tx.Lit(saved.Db.ToLowerInvariant())}");
                (frame, Db, NoCount, XactAbort, sqlText, tableVars, returnValue) = (saved.frame, saved.Db, saved.NoCount, saved.XactAbort, saved.sqlText, saved.tableVars, saved.returnValue);
            }
        }

        static readonly ConcurrentDictionary<string, IList<ProcedureParameter>> declCache = new ConcurrentDictionary<string, IList<ProcedureParameter>>();
        int ExecuteSql(List<Arg> args)
        {
            if (args.Count == 0) throw new SqlErr(201, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
            var stmt = Convert.ToString(args[0].Value);
            var vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
            var outs = new List<(Var, Arg)>();
            if (args.Count > 1 && args[1].Value is string decl && decl.Trim().Length > 0)
            {
                var ps = declCache.GetOrAdd(decl, d => Parse("CREATE PROCEDURE tds_decl " + d + " AS RETURN").Batches[0].Statements.OfType<ProcedureStatementBody>().First().Parameters);
                for (int i = 0; i < ps.Count; i++)
                {
                    var p = ps[i];
                    var v = Var.Of(p.VariableName.Value, Tx.PgType(p.DataType), null);
                    var a = args.Skip(2).FirstOrDefault(x => x.Name != null && x.Name.Equals(v.Name, StringComparison.OrdinalIgnoreCase))
                            ?? (i + 2 < args.Count && args[i + 2].Name == null ? args[i + 2] : null);
                    if (a != null) { v.Value = a.Value is DBNull ? null : a.Value; if (a.Output) outs.Add((v, a)); }
                    vars[v.Name] = v;
                }
            }
            ProcDepth++;
            var savedRet = returnValue;
            try { Batch(stmt, vars, true); }
            finally { ProcDepth--; returnValue = savedRet; }
            foreach (var (v, a) in outs) { a.Value = v.Value; if (a.Source != null) a.Source.Value = Coerce(v.Value, a.Source); }
            return 0;
        }

        int AppLock(List<Arg> args, bool take)
        {
            string Get(string n, string def) => Convert.ToString(args.FirstOrDefault(a => a.Name != null && a.Name.Equals(n, StringComparison.OrdinalIgnoreCase))?.Value ?? def);
            var res = Get("@Resource", args.Count > 0 ? Convert.ToString(args[0].Value) : "");
            var owner = Get("@LockOwner", "Transaction");
            var mode = Get("@LockMode", "Exclusive");
            var timeout = int.Parse(Get("@LockTimeout", "-1"));
            bool xact = owner.Equals("Transaction", StringComparison.OrdinalIgnoreCase);
            if (xact && TranCount == 0 && !ScriptMode) return -999;
            var key = $"hashtext({Tx.Lit(Db.ToLowerInvariant() + ":" + res.ToLowerInvariant())})";
            // Only modes starting with Shared take a shared lock; Update and IntentShared take an
            // exclusive one here, so they block Shared holders, which they do not in SQL Server.
            bool shared = mode.StartsWith("Shared", StringComparison.OrdinalIgnoreCase);
            if (!take)
            {
                // A Transaction-owned lock is not released here and 0 is returned; PostgreSQL
                // transaction-level advisory locks cannot be released early, so it is held until
                // the transaction ends, whereas SQL Server releases it at once.
                if (xact) return 0;
                return Convert.ToBoolean(Scalar($"SELECT pg_advisory_unlock{(shared ? "_shared" : "")}({key})")) ? 0 : -999;
            }
            var fn = "pg_try_advisory" + (xact ? "_xact" : "") + "_lock" + (shared ? "_shared" : "");
            var until = DateTime.UtcNow.AddMilliseconds(timeout < 0 ? int.MaxValue : timeout);
            while (true)
            {
                if (Convert.ToBoolean(Scalar($"SELECT {fn}({key})"))) return 0;
                if (DateTime.UtcNow >= until) return -1;
                System.Threading.Thread.Sleep(20);
            }
        }

        int Rename(List<Arg> args)
        {
            var obj = Convert.ToString(args[0].Value); var nn = Convert.ToString(args[1].Value);
            // Any @objtype other than COLUMN or INDEX is renamed as a table with ALTER TABLE, and
            // no caution message is sent as SQL Server does.
            var kind = args.Count > 2 ? Convert.ToString(args[2].Value).ToUpperInvariant() : "OBJECT";
            var parts = obj.Replace("[", "").Replace("]", "").Split('.');
            var tx = new Tx(this);
            if (kind == "COLUMN")
            {
                var tbl = Tx.Q(tx.SchemaOf(null, parts.Length > 2 ? parts[parts.Length - 3] : null)) + "." + Tx.Q(parts[parts.Length - 2]);
                PgExec($"ALTER TABLE {tbl} RENAME COLUMN {Tx.Q(parts[parts.Length - 1])} TO {Tx.Q(nn)}");
            }
            else if (kind == "INDEX")
            {
                var sch = Tx.Q(tx.SchemaOf(null, parts.Length > 2 ? parts[parts.Length - 3] : null));
                var t = parts[parts.Length - 2].ToLowerInvariant();
                PgExec($"ALTER INDEX {sch}.{Tx.Q(t + "__" + parts[parts.Length - 1])} RENAME TO {Tx.Q(t + "__" + nn)}");
            }
            else
            {
                var sch = Tx.Q(tx.SchemaOf(null, parts.Length > 1 ? parts[parts.Length - 2] : null));
                PgExec($"ALTER TABLE {sch}.{Tx.Q(parts[parts.Length - 1])} RENAME TO {Tx.Q(nn)}");
            }
            Catalog.Invalidate();
            return 0;
        }

        // ---------- RPC requests ----------
        public void Rpc(string name, List<Arg> args)
        {
            int ret = 0;
            bool failed = false;
            try
            {
                string schema = Db.ToLowerInvariant(), proc = name;
                if (name.Contains('.') || name.Contains('['))
                {
                    var ids = Parse("EXEC " + name).Batches[0].Statements.OfType<ExecuteStatement>().First();
                    var pn = ((ExecutableProcedureReference)ids.ExecuteSpecification.ExecutableEntity).ProcedureReference.ProcedureReference.Name;
                    proc = pn.BaseIdentifier.Value;
                    schema = new Tx(this).SchemaOf(pn.DatabaseIdentifier?.Value, pn.SchemaIdentifier?.Value);
                }
                var isUser = !proc.StartsWith("sp_", StringComparison.OrdinalIgnoreCase);
                if (isUser) ProcDepth++;
                try { ret = CallProc(schema, proc, args); }
                finally { if (isUser) ProcDepth--; }
            }
            catch (Exception e) when (e is SqlErr || e is Npgsql.NpgsqlException || e is InvalidCastException || e is FormatException || e is OverflowException || e is NullReferenceException || e is ArgumentException || e is InvalidOperationException || e is IndexOutOfRangeException)
            {
                var err = e as SqlErr ?? new SqlErr(50000, "SQL Server stand-in: " + e.Message);
                if (!(e is SqlErr)) TdsConn.Log("internal error: " + e);
                LastErr = err; if ((XactAbort || err.Number == 1205) && TranCount > 0) { try { Rollback(); } catch { } } Out.Error(err); failed = true;
            }
            Out.ReturnStatus(ret);
            for (int i = 0; i < args.Count; i++)
                if (args[i].Output) Out.ReturnValue(new Var { Name = args[i].Name, Value = args[i].Value is DBNull ? null : args[i].Value, Type = args[i].Source?.Type }, i);
            Out.Done(failed ? ERROR : (ushort)0, 0xE0, 0, 0xFE);
        }
    }
}

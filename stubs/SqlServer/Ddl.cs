// Stands in for SQL Server's DDL: CREATE/ALTER/DROP of tables, indexes, views, schemas, databases and
// procedures, written as PostgreSQL. Text columns get the case-insensitive collation tds.ci; comments keep the
// SQL Server spelling of tables, columns and indexes ("Name" or "Name|tinyint"); procedures are kept as T-SQL
// in tds.procs and run by the interpreter.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStub
{
    partial class Session
    {
        public List<string> Deferred;   // foreign keys of a schema script, added after all its tables

        void DdlRun(string sql) { Run(sql, null); }

        bool Ddl(TSqlStatement st)
        {
            var tx = new Tx(this);
            switch (st)
            {
                case CreateTableStatement ct:
                    {
                        var full = tx.Table(ct.SchemaObjectName);
                        var (schema, table) = tx.TableParts(ct.SchemaObjectName);
                        var after = new List<string>();
                        DdlRun("CREATE TABLE " + full + " (" + ColumnList(ct.Definition, full, table, after) + ")");
                        if (schema != "pg_temp") after.Insert(0, $"COMMENT ON TABLE {full} IS {Tx.Lit(ct.SchemaObjectName.BaseIdentifier.Value)}");
                        After(after);
                        break;
                    }
                case AlterTableAddTableElementStatement at:
                    {
                        var full = tx.Table(at.SchemaObjectName);
                        var table = tx.TableParts(at.SchemaObjectName).table;
                        var after = new List<string>();
                        foreach (var c in at.Definition.ColumnDefinitions) DdlRun($"ALTER TABLE {full} ADD COLUMN " + Column(c, full, table, after, out _));
                        foreach (var c in at.Definition.TableConstraints)
                        {
                            if (c is DefaultConstraintDefinition dc)
                            {
                                var t2 = new Tx(this); t2.E(dc.Expression);
                                // A named DEFAULT constraint becomes a plain column default here,
                                // so its name is not kept and a later DROP CONSTRAINT by that name
                                // finds nothing; SQL Server keeps it as a named constraint.
                                DdlRun($"ALTER TABLE {full} ALTER COLUMN {Tx.Q(dc.Column.Value)} SET DEFAULT {t2}");
                                continue;
                            }
                            var s = Constraint(c, full, table, after);
                            if (s != null) DdlRun($"ALTER TABLE {full} ADD {s}");
                        }
                        foreach (var ix in at.Definition.Indexes) after.Add(Index(ix.Name.Value, ix.Unique, ix.Columns, ix.IncludeColumns, ix.FilterPredicate, full, table));
                        After(after);
                        break;
                    }
                case AlterTableAlterColumnStatement ac:
                    {
                        var full = tx.Table(ac.SchemaObjectName);
                        var col = Tx.Q(ac.ColumnIdentifier.Value);
                        if (ac.DataType != null)
                        {
                            var t = Tx.PgType(ac.DataType, true);
                            if (Tx.IsStrType(ac.DataType)) t += " COLLATE tds.ci";
                            DdlRun($"ALTER TABLE {full} ALTER COLUMN {col} TYPE {t} USING {col}::{t.Split(' ')[0]}");
                        }
                        if (ac.AlterTableAlterColumnOption == AlterTableAlterColumnOption.NotNull) DdlRun($"ALTER TABLE {full} ALTER COLUMN {col} SET NOT NULL");
                        if (ac.AlterTableAlterColumnOption == AlterTableAlterColumnOption.Null) DdlRun($"ALTER TABLE {full} ALTER COLUMN {col} DROP NOT NULL");
                        break;
                    }
                case AlterTableDropTableElementStatement ad:
                    {
                        var full = tx.Table(ad.SchemaObjectName);
                        var table = tx.TableParts(ad.SchemaObjectName).table;
                        foreach (var el in ad.AlterTableDropTableElements)
                        {
                            if (el.TableElementType == TableElementType.Column) DdlRun($"ALTER TABLE {full} DROP COLUMN {(el.IsIfExists ? "IF EXISTS " : "")}{Tx.Q(el.Name.Value)}");
                            else if (el.TableElementType == TableElementType.Index) DdlRun($"DROP INDEX IF EXISTS {full.Split('.')[0]}.{Tx.Q(table + "__" + el.Name.Value)}");
                            else DdlRun($"ALTER TABLE {full} DROP CONSTRAINT IF EXISTS {Tx.Q(el.Name.Value)}");
                        }
                        break;
                    }
                // ALTER TABLE ... CHECK or NOCHECK CONSTRAINT is accepted and ignored, so the
                // constraints stay enforced; SQL Server turns their checking off or on.
                case AlterTableConstraintModificationStatement _: return true;
                case CreateIndexStatement ci:
                    {
                        var full = tx.Table(ci.OnName);
                        DdlRun(Index(ci.Name.Value, ci.Unique, ci.Columns, ci.IncludeColumns, ci.FilterPredicate, full, tx.TableParts(ci.OnName).table));
                        DdlRun($"COMMENT ON INDEX {full.Split('.')[0]}.{Tx.Q(tx.TableParts(ci.OnName).table + "__" + ci.Name.Value)} IS {Tx.Lit(ci.Name.Value)}");
                        break;
                    }
                case DropIndexStatement di:
                    foreach (var c in di.DropIndexClauses)
                    {
                        string sch, idx;
                        if (c is DropIndexClause dc) { sch = tx.Table(dc.Object).Split('.')[0]; idx = dc.Object.BaseIdentifier.Value + "__" + dc.Index.Value; }
                        else
                        {   // DROP INDEX [schema].[table].[index]
                            var ids = ((BackwardsCompatibleDropIndexClause)c).Index.Identifiers;
                            sch = Tx.Q(tx.SchemaOf(null, ids.Count > 2 ? ids[ids.Count - 3].Value : null)); idx = ids[ids.Count - 2].Value + "__" + ids[ids.Count - 1].Value;
                        }
                        DdlRun($"DROP INDEX {(di.IsIfExists ? "IF EXISTS " : "")}{sch}.{Tx.Q(idx)}");
                    }
                    break;
                // ALTER TABLE ... REBUILD succeeds with no effect here, while SQL Server rebuilds
                // the table's storage.
                case AlterTableRebuildStatement _: return true;
                case ViewStatementBody v:
                    {
                        var full = tx.Table(v.SchemaObjectName);
                        tx.SelectStatement(v.SelectStatement, true);
                        var cols = v.Columns.Count > 0 ? " (" + string.Join(", ", v.Columns.Select(c => Tx.Q(c.Value))) + ")" : "";
                        var body = $"VIEW {full}{cols} AS {tx}";
                        try { Run("CREATE OR REPLACE " + body, tx.Args); }
                        catch (SqlErr) when (!(v is CreateViewStatement)) { DdlRun($"DROP VIEW IF EXISTS {full}"); Run("CREATE " + body, tx.Args); }
                        var after = new List<string> { $"COMMENT ON VIEW {full} IS {Tx.Lit(v.SchemaObjectName.BaseIdentifier.Value)}" };
                        var names = v.Columns.Count > 0 ? v.Columns.Select(c => c.Value).ToList() : tx.TopNames.Values.ToList();
                        foreach (var n in names) after.Add($"DO $$BEGIN EXECUTE 'COMMENT ON COLUMN {full.Replace("'", "''")}.{Tx.Q(n).Replace("'", "''")} IS {Tx.Lit(n).Replace("'", "''")}'; EXCEPTION WHEN others THEN NULL; END$$");
                        After(after);
                        break;
                    }
                case ProcedureStatementBody p:
                    {
                        var n = p.ProcedureReference.Name;
                        var schema = tx.SchemaOf(n.DatabaseIdentifier?.Value, n.SchemaIdentifier?.Value);
                        if (sqlText == null) throw new SqlErr(102, "CREATE PROCEDURE must be sent as text.");
                        var src = sqlText.Substring(p.StartOffset, p.FragmentLength);
                        Run("INSERT INTO tds.procs(schema_name, name, src) VALUES ($1, $2, $3) ON CONFLICT (schema_name, name) DO UPDATE SET src = EXCLUDED.src",
                            new List<Var> { Var.Of("@a", "text", schema), Var.Of("@b", "text", n.BaseIdentifier.Value.ToLowerInvariant()), Var.Of("@c", "text", src) });
                        ForgetProcs();
                        return true;
                    }
                case DropObjectsStatement d:
                    {
                        // Only tables, views and procedures can be dropped here; any other DROP,
                        // such as of a function or trigger, falls through as unsupported, while
                        // SQL Server drops it.
                        var kind = d is DropTableStatement ? "TABLE" : d is DropViewStatement ? "VIEW" : d is DropProcedureStatement ? "PROC" : null;
                        if (kind == null) return false;
                        foreach (var o in d.Objects)
                        {
                            if (kind == "PROC")
                            {
                                var n = Run("DELETE FROM tds.procs WHERE schema_name = $1 AND name = $2", new List<Var> { Var.Of("@a", "text", tx.TableParts(o).schema), Var.Of("@b", "text", tx.TableParts(o).table) }).Affected;
                                if (n == 0 && !d.IsIfExists) throw new SqlErr(3701, $"Cannot drop the procedure '{o.BaseIdentifier.Value}', because it does not exist or you do not have permission.");
                                ForgetProcs();
                            }
                            else DdlRun($"DROP {kind} {(d.IsIfExists ? "IF EXISTS " : "")}{tx.Table(o)}");
                        }
                        break;
                    }
                case TruncateTableStatement t: DdlRun($"TRUNCATE {tx.Table(t.TableName)} RESTART IDENTITY"); return true;
                case CreateSchemaStatement cs: DdlRun($"CREATE SCHEMA IF NOT EXISTS {Tx.Q(tx.SchemaOf(null, cs.Name.Value))}"); break;
                // CREATE DATABASE makes a PostgreSQL schema rather than a separate database, and
                // its options are ignored.
                case CreateDatabaseStatement cd: DdlRun($"CREATE SCHEMA IF NOT EXISTS {Tx.Q(cd.DatabaseName.Value)}"); break;
                // ALTER DATABASE, GRANT, DENY and REVOKE succeed without changing any setting or
                // permission, unlike SQL Server.
                case AlterDatabaseStatement _: case GrantStatement _: case DenyStatement _: case RevokeStatement _: return true;
                default: return false;
            }
            Catalog.Invalidate();
            return true;
        }

        void After(List<string> after)
        {
            foreach (var s in after)
                if (Deferred != null && s.Contains(" FOREIGN KEY ")) Deferred.Add(s); else DdlRun(s);
        }

        string ColumnList(TableDefinition def, string full, string table, List<string> after)
        {
            var parts = new List<string>();
            foreach (var c in def.ColumnDefinitions) parts.Add(Column(c, full, table, after, out _));
            foreach (var c in def.TableConstraints) { var s = Constraint(c, full, table, after); if (s != null) parts.Add(s); }
            if (full != null) foreach (var ix in def.Indexes) after.Add(Index(ix.Name.Value, ix.Unique, ix.Columns, ix.IncludeColumns, ix.FilterPredicate, full, table));
            return string.Join(", ", parts);
        }

        string Column(ColumnDefinition c, string full, string table, List<string> after, out string type)
        {
            var name = Tx.Q(c.ColumnIdentifier.Value);
            if (c.ComputedColumnExpression != null)
            {
                var tc = new Tx(this); tc.E(c.ComputedColumnExpression);
                type = "text";
                // A computed column is always stored as text and filled on write, whatever the
                // expression's type; SQL Server derives the column type from the expression and,
                // unless PERSISTED, computes it on read.
                return $"{name} text GENERATED ALWAYS AS (CAST({tc} AS text)) STORED";
            }
            type = Tx.PgType(c.DataType, true);
            var sb = new System.Text.StringBuilder(name + " " + type);
            if (Tx.IsStrType(c.DataType)) sb.Append(" COLLATE tds.ci");
            if (c.IdentityOptions != null)
                sb.Append($" GENERATED BY DEFAULT AS IDENTITY (START WITH {c.IdentityOptions.IdentitySeed?.ToSql() ?? "1"} INCREMENT BY {c.IdentityOptions.IdentityIncrement?.ToSql() ?? "1"})");
            if (c.DefaultConstraint != null) { var t = new Tx(this); t.E(c.DefaultConstraint.Expression); sb.Append(" DEFAULT " + t); }
            foreach (var k in c.Constraints)
            {
                if (k is NullableConstraintDefinition n) sb.Append(n.Nullable ? " NULL" : " NOT NULL");
                else if (k is ForeignKeyConstraintDefinition fk) Fk(fk, new[] { c.ColumnIdentifier.Value }, full, after);
                else { var s = Constraint(k, full, table, after); if (s != null) sb.Append(" " + s); }
            }
            if (full != null && !full.StartsWith("pg_temp"))
            {
                var sqlType = c.DataType is SqlDataTypeReference sd && sd.SqlDataTypeOption == SqlDataTypeOption.TinyInt ? "|tinyint" : "";
                after.Add($"COMMENT ON COLUMN {full}.{name} IS {Tx.Lit(c.ColumnIdentifier.Value + sqlType)}");
            }
            return sb.ToString();
        }

        string Constraint(ConstraintDefinition k, string full, string table, List<string> after)
        {
            var cname = k.ConstraintIdentifier != null ? "CONSTRAINT " + Tx.Q(k.ConstraintIdentifier.Value) + " " : "";
            switch (k)
            {
                case UniqueConstraintDefinition u:
                    if (k.ConstraintIdentifier != null && full != null && !full.StartsWith("pg_temp"))
                        after.Add($"COMMENT ON INDEX {full.Split('.')[0]}.{Tx.Q(k.ConstraintIdentifier.Value)} IS {Tx.Lit(k.ConstraintIdentifier.Value)}");
                    var cols = u.Columns.Count > 0 ? " (" + string.Join(", ", u.Columns.Select(c => Tx.Q(c.Column.MultiPartIdentifier.Identifiers.Last().Value))) + ")" : "";
                    return cname + (u.IsPrimaryKey ? "PRIMARY KEY" : "UNIQUE NULLS NOT DISTINCT") + cols;
                case ForeignKeyConstraintDefinition fk:
                    Fk(fk, null, full, after);
                    return null;
                case CheckConstraintDefinition ch:
                    { var t = new Tx(this); t.Bool(ch.CheckCondition); return cname + "CHECK (" + t + ")"; }
                case DefaultConstraintDefinition _: return null;
            }
            return null;
        }

        void Fk(ForeignKeyConstraintDefinition fk, string[] cols, string full, List<string> after)
        {
            var tx = new Tx(this);
            var c = cols ?? fk.Columns.Select(x => x.Value).ToArray();
            var s = (fk.ConstraintIdentifier != null ? "CONSTRAINT " + Tx.Q(fk.ConstraintIdentifier.Value) + " " : "")
                + "FOREIGN KEY (" + string.Join(", ", c.Select(Tx.Q)) + ") REFERENCES " + tx.Table(fk.ReferenceTableName)
                + (fk.ReferencedTableColumns.Count > 0 ? " (" + string.Join(", ", fk.ReferencedTableColumns.Select(x => Tx.Q(x.Value))) + ")" : "");
            string Act(DeleteUpdateAction a) => a switch { DeleteUpdateAction.Cascade => "CASCADE", DeleteUpdateAction.SetNull => "SET NULL", DeleteUpdateAction.SetDefault => "SET DEFAULT", _ => "NO ACTION" };
            after.Add($"ALTER TABLE {full} ADD " + s + " ON DELETE " + Act(fk.DeleteAction) + " ON UPDATE " + Act(fk.UpdateAction));
            if (fk.ConstraintIdentifier != null)
                after.Add($"COMMENT ON CONSTRAINT {Tx.Q(fk.ConstraintIdentifier.Value)} ON {full} IS {Tx.Lit(fk.ConstraintIdentifier.Value)} -- FOREIGN KEY ");
        }

        string Index(string name, bool unique, IList<ColumnWithSortOrder> cols, IList<ColumnReferenceExpression> include, BooleanExpression filter, string full, string table)
        {
            var sb = new System.Text.StringBuilder($"CREATE {(unique ? "UNIQUE " : "")}INDEX {Tx.Q(table + "__" + name)} ON {full} (");
            sb.Append(string.Join(", ", cols.Select(c => Tx.Q(c.Column.MultiPartIdentifier.Identifiers.Last().Value) + (c.SortOrder == SortOrder.Descending ? " DESC" : ""))));
            sb.Append(")");
            if (include != null && include.Count > 0) sb.Append(" INCLUDE (" + string.Join(", ", include.Select(c => Tx.Q(c.MultiPartIdentifier.Identifiers.Last().Value))) + ")");
            if (unique && filter == null) sb.Append(" NULLS NOT DISTINCT");
            if (filter != null) { var t = new Tx(this); t.Bool(filter); sb.Append(" WHERE " + t); }
            return sb.ToString();
        }
    }

    static class FragmentExt
    {
        public static string ToSql(this TSqlFragment f)
        {
            new Sql160ScriptGenerator().GenerateScript(f, out var s);
            return s;
        }
    }
}

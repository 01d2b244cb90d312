// Stands in for a SQL Server session (SPID): database context, variables, transactions and errors,
// with every data statement run on one PostgreSQL connection of its own.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStub
{
    class SqlErr : Exception
    {
        public int Number; public byte Class = 16; public byte State = 1; public bool AbortBatch;
        public SqlErr(int number, string msg, byte cls = 16) : base(msg) { Number = number; Class = cls; }
    }

    class Var
    {
        public string Name, Type = "nvarchar", TempTable;   // Type: T-SQL type name; TempTable: table variable
        public string PgType = "text";
        public NpgsqlDbType Db = NpgsqlDbType.Unknown;
        public object Value;
        public bool Output;
        public bool IsString => Db == NpgsqlDbType.Unknown;
        public static Var Of(string name, string pgType, object value)
        {
            var v = new Var { Name = name, PgType = pgType, Value = value is DBNull ? null : value };
            var t = pgType.Split('(')[0];
            (v.Type, v.Db) = t switch
            {
                "integer" => ("int", NpgsqlDbType.Integer), "bigint" => ("bigint", NpgsqlDbType.Bigint), "smallint" => ("smallint", NpgsqlDbType.Smallint),
                "boolean" => ("bit", NpgsqlDbType.Boolean), "numeric" => ("decimal", NpgsqlDbType.Numeric), "double precision" => ("float", NpgsqlDbType.Double),
                "real" => ("real", NpgsqlDbType.Real), "timestamp" => ("datetime2", NpgsqlDbType.Timestamp), "date" => ("date", NpgsqlDbType.Date),
                "time" => ("time", NpgsqlDbType.Time), "timestamptz" => ("datetimeoffset", NpgsqlDbType.TimestampTz), "uuid" => ("uniqueidentifier", NpgsqlDbType.Uuid),
                "bytea" => ("varbinary", NpgsqlDbType.Bytea), _ => ("nvarchar", NpgsqlDbType.Unknown)
            };
            return v;
        }
        public NpgsqlParameter Param()
        {
            var p = new NpgsqlParameter { NpgsqlDbType = Db };
            object val = Value;
            if (val == null) { p.Value = DBNull.Value; return p; }
            try
            {
                switch (Db)
                {
                    case NpgsqlDbType.Unknown: val = val is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss.fffffff") : val is bool b ? (b ? "1" : "0") : val is byte[] bs ? System.Text.Encoding.UTF8.GetString(bs) : Convert.ToString(val, System.Globalization.CultureInfo.InvariantCulture); break;
                    case NpgsqlDbType.Integer: val = Convert.ToInt32(val); break;
                    case NpgsqlDbType.Bigint: val = Convert.ToInt64(val); break;
                    case NpgsqlDbType.Smallint: val = Convert.ToInt16(val); break;
                    case NpgsqlDbType.Boolean: val = val is string s ? s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToBoolean(val); break;
                    case NpgsqlDbType.Numeric: val = Convert.ToDecimal(val); break;
                    case NpgsqlDbType.Double: val = Convert.ToDouble(val); break;
                    case NpgsqlDbType.Real: val = Convert.ToSingle(val); break;
                    case NpgsqlDbType.Timestamp: val = DateTime.SpecifyKind(val is string ts ? DateTime.Parse(ts) : val is DateTimeOffset o ? o.DateTime : (DateTime)val, DateTimeKind.Unspecified); break;
                    case NpgsqlDbType.Date: val = val is string ds ? DateTime.Parse(ds).Date : val is DateTimeOffset od ? od.Date : ((DateTime)val).Date; break;
                    case NpgsqlDbType.TimestampTz: val = val is DateTimeOffset dto ? dto.UtcDateTime : DateTime.SpecifyKind((DateTime)val, DateTimeKind.Utc); break;
                    case NpgsqlDbType.Uuid: val = val is string gs ? Guid.Parse(gs) : val; break;
                    case NpgsqlDbType.Bytea: val = val is string bs2 ? System.Text.Encoding.Unicode.GetBytes(bs2) : val; break;
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            { throw new SqlErr(245, $"Conversion failed when converting the value '{Value}' to data type {Type}."); }
            p.Value = val;
            return p;
        }
    }

    class Col { public string Name; public uint Oid; public string TypeName; public uint TableOid; public short Attnum; public bool Tiny; public int Size; }
    class Rs { public List<Col> Cols = new List<Col>(); public List<object[]> Rows = new List<object[]>(); public int Affected; }

    interface IOut
    {
        void Rows(Rs rs);
        void Done(ushort status, int curCmd, long count, byte token);   // token 0xFD DONE, 0xFE DONEPROC, 0xFF DONEINPROC
        void Error(SqlErr e);
        void Info(string msg, int number = 0);
        void Env(byte type, byte[] newValue, byte[] oldValue);
        void EnvDb(string newDb, string oldDb);
        void ReturnStatus(int value);
        void ReturnValue(Var v, int ordinal);
    }

    partial class Session
    {
        public static string PgConnString;
        static int spids = 50;
        static long tranIds = 1;
        public readonly int Spid = System.Threading.Interlocked.Increment(ref spids);
        public NpgsqlConnection Pg;
        public string Db, LoginDb, AppName;
        public IOut Out;
        public int TranCount; public long TranId; public bool ScriptMode;
        public bool NoCount, XactAbort;
        public long RowCount; public object ScopeIdentity; public SqlErr LastErr;
        public int ProcDepth;
        Dictionary<string, Var> frame = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);

        public Var FindVar(string name) => frame.TryGetValue(name, out var v) ? v : null;

        public void Open(string db)
        {
            Pg = new NpgsqlConnection(PgConnString);
            Pg.Open();
            PgExec("SET search_path = tds, pg_catalog, public");
            UseDb(db, false);
        }
        public void UseDb(string db, bool announce)
        {
            var schema = db.ToLowerInvariant();
            var exists = Scalar("SELECT count(*) FROM pg_namespace WHERE nspname = $1", schema);
            if (Convert.ToInt64(exists) == 0)
            {
                // A database that does not exist is created as an empty schema when no
                // announcement is asked for (the login database) or in script mode, where SQL
                // Server refuses a login to a missing database; only an announced USE outside
                // script mode gives error 911.
                if (announce && !ScriptMode) throw new SqlErr(911, $"Database '{db}' does not exist. Make sure that the name is entered correctly.");
                PgExec($"CREATE SCHEMA IF NOT EXISTS {Tx.Q(schema)}");
                Console.Error.WriteLine($"[sqlserver] created empty database {db} for a login");
            }
            var old = Db;
            Db = db;
            PgExec($"SET tds.db = {Tx.Lit(schema)}");
            if (announce && Out != null) { Out.EnvDb(db, old ?? db); Out.Info($"Changed database context to '{db}'.", 5701); }
        }

        public void PgExec(string sql)
        {
            using var c = new NpgsqlCommand(sql, Pg) { CommandTimeout = 0 };
            c.ExecuteNonQuery();
        }
        public object Scalar(string sql, params object[] args)
        {
            using var c = new NpgsqlCommand(sql, Pg) { CommandTimeout = 0 };
            foreach (var a in args) c.Parameters.Add(new NpgsqlParameter { Value = a ?? DBNull.Value });
            return c.ExecuteScalar();
        }

        // ---------- running one translated statement ----------
        public Rs Run(string sql, List<Var> args)
        {
            var batch = new NpgsqlBatch(Pg) { Timeout = 0 };
            bool sp = TranCount > 0 && !ScriptMode;
            if (sp) batch.BatchCommands.Add(new NpgsqlBatchCommand("SAVEPOINT tds_sp"));
            var bc = new NpgsqlBatchCommand(sql);
            if (args != null) foreach (var a in args) bc.Parameters.Add(a.Param());
            batch.BatchCommands.Add(bc);
            if (sp) batch.BatchCommands.Add(new NpgsqlBatchCommand("RELEASE SAVEPOINT tds_sp"));
            try
            {
                Rs rs = null;
                using (var r = batch.ExecuteReader())
                {
                    do { if (r.FieldCount > 0 && rs == null) rs = Buffer(r); } while (r.NextResult());
                }
                rs ??= new Rs();
                rs.Affected = bc.RecordsAffected;
                foreach (var c in rs.Cols)
                    if (c.TableOid != 0 && c.Attnum > 0 && Catalog.ColumnComment(this, c.TableOid, c.Attnum) is string orig)
                    {   // SQL Server spelling of the column, and tinyint
                        var parts = orig.Split('|');
                        if (parts[0].Equals(c.Name, StringComparison.OrdinalIgnoreCase)) c.Name = parts[0];
                        c.Tiny = parts.Length > 1 && parts[1] == "tinyint";
                    }
                return rs;
            }
            catch (PostgresException e)
            {
                if (sp) { try { PgExec("ROLLBACK TO SAVEPOINT tds_sp; RELEASE SAVEPOINT tds_sp"); } catch { } }
                if (Environment.GetEnvironmentVariable("TDS_TRACE") != null) Console.Error.WriteLine("[sqlserver] pg error " + e.SqlState + " " + e.MessageText + "\n  " + sql);
                throw Map(e);
            }
            finally { batch.Dispose(); }
        }

        Rs Buffer(NpgsqlDataReader r)
        {
            var rs = new Rs();
            var schema = r.GetColumnSchema();
            for (int i = 0; i < r.FieldCount; i++)
            {
                var s = schema[i];
                var c = new Col { Name = r.GetName(i), Oid = s.TypeOID, TypeName = r.GetDataTypeName(i), TableOid = s.TableOID, Attnum = s.ColumnAttributeNumber ?? 0, Size = s.ColumnSize ?? -1 };
                if (c.Name == "?column?") c.Name = "";
                rs.Cols.Add(c);
            }
            while (r.Read())
            {
                var row = new object[r.FieldCount];
                for (int i = 0; i < row.Length; i++)
                {
                    if (r.IsDBNull(i)) { row[i] = null; continue; }
                    try { row[i] = r.GetValue(i); }
                    catch (InvalidCastException) { row[i] = r.GetFieldValue<string>(i); }
                    catch (OverflowException) { row[i] = r.GetFieldValue<string>(i); }
                }
                rs.Rows.Add(row);
            }
            return rs;
        }

        // ---------- PostgreSQL errors as SQL Server errors ----------
        SqlErr Map(PostgresException e)
        {
            string obj = e.SchemaName != null && e.TableName != null ? Catalog.ObjName(this, e.SchemaName, e.TableName) : e.TableName;
            switch (e.SqlState)
            {
                case "23505":
                    {
                        var d = e.Detail ?? "";
                        int i = d.IndexOf(")=("), j = d.LastIndexOf(") already exists");
                        var val = i >= 0 && j > i ? d.Substring(i + 3, j - i - 3) : "";
                        var cname = e.ConstraintName ?? "";
                        var tbl = (e.TableName ?? "") + "__";
                        if (cname.StartsWith(tbl))
                            return new SqlErr(2601, $"Cannot insert duplicate key row in object '{obj}' with unique index '{Catalog.IndexName(this, e.SchemaName, cname)}'. The duplicate key value is ({val}).", 14);
                        var kind = Catalog.IsPrimaryKey(this, e.SchemaName, cname) ? "PRIMARY KEY" : "UNIQUE KEY";
                        return new SqlErr(2627, $"Violation of {kind} constraint '{Catalog.IndexName(this, e.SchemaName, cname)}'. Cannot insert duplicate key in object '{obj}'. The duplicate key value is ({val}).", 14);
                    }
                case "23503":
                    {
                        var del = e.MessageText.Contains("update or delete");
                        var cname = Catalog.IndexName(this, e.SchemaName, e.ConstraintName ?? "");
                        // Only DELETE or INSERT is named: a PostgreSQL "update or delete"
                        // violation reads as DELETE and any other as INSERT, so a failing UPDATE
                        // is reported as INSERT, unlike SQL Server, which names the UPDATE
                        // statement.
                        var verb = del ? "DELETE" : "INSERT";
                        return new SqlErr(547, $"The {verb} statement conflicted with the {(del ? "REFERENCE" : "FOREIGN KEY")} constraint \"{cname}\". The conflict occurred in database \"{Db}\", table \"{obj}\".");
                    }
                case "23502":
                    // The message always ends in "INSERT fails", also for an UPDATE that sets a
                    // NULL, where SQL Server says "UPDATE fails".
                    return new SqlErr(515, $"Cannot insert the value NULL into column '{e.ColumnName}', table '{Db}.{obj}'; column does not allow nulls. INSERT fails.");
                case "23514": return new SqlErr(547, $"The statement conflicted with the CHECK constraint \"{e.ConstraintName}\". The conflict occurred in database \"{Db}\", table \"{obj}\".");
                // The object name is not extracted: PostgreSQL's own message text is appended,
                // unlike SQL Server's "Invalid object name 'X'.". Numbers 207, 402, 245, 8115 and
                // 102 below likewise carry PostgreSQL's wording.
                case "42P01": return new SqlErr(208, "Invalid object name: " + e.MessageText);
                case "42703": return new SqlErr(207, "Invalid column name: " + e.MessageText);
                case "42883": return new SqlErr(402, "The data types are incompatible: " + e.MessageText);
                // The message names no object and ends with PostgreSQL's text, where SQL Server
                // puts the object name in quotes inside the sentence.
                case "42P07": case "42710": return new SqlErr(2714, "There is already an object named in the database: " + e.MessageText);
                case "22012": return new SqlErr(8134, "Divide by zero error encountered.");
                case "22001": return new SqlErr(8152, "String or binary data would be truncated.");
                case "22P02": case "22007": case "22008": return new SqlErr(245, "Conversion failed: " + e.MessageText);
                case "22003": return new SqlErr(8115, "Arithmetic overflow error: " + e.MessageText);
                case "40P01": return new SqlErr(1205, "Transaction was deadlocked on lock resources with another process and has been chosen as the deadlock victim. Rerun the transaction.", 13);
                case "55P03": return new SqlErr(1222, "Lock request time out period exceeded.");
                case "42601": return new SqlErr(102, "Incorrect syntax: " + e.MessageText, 15);
            }
            // Any PostgreSQL error not matched above comes out as number 50000 with PostgreSQL's
            // message and detail, the number SQL Server keeps for user-raised errors, not the
            // number SQL Server would give for the same fault.
            return new SqlErr(50000, e.MessageText + (e.Detail != null ? " " + e.Detail : ""));
        }

        // ---------- transactions ----------
        static byte[] Desc(long id) => BitConverter.GetBytes(id);
        public void Begin()
        {
            // In script mode BEGIN, COMMIT and ROLLBACK only count nesting and send no environment
            // change, since the caller keeps one PostgreSQL transaction open for the whole script.
            if (TranCount == 0 && !ScriptMode)
            {
                PgExec("BEGIN ISOLATION LEVEL READ COMMITTED");
                TranId = System.Threading.Interlocked.Increment(ref tranIds);
                Out?.Env(8, Desc(TranId), new byte[0]);
            }
            TranCount++;
        }
        public void Commit()
        {
            if (TranCount == 0) throw new SqlErr(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (--TranCount == 0 && !ScriptMode) { PgExec("COMMIT"); Out?.Env(9, new byte[0], Desc(TranId)); }
        }
        public void Rollback(string savepoint = null)
        {
            if (TranCount == 0) throw new SqlErr(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (savepoint != null) { PgExec("ROLLBACK TO SAVEPOINT " + Tx.Q(savepoint)); return; }
            TranCount = 0;
            if (!ScriptMode) { PgExec("ROLLBACK"); Out?.Env(10, new byte[0], Desc(TranId)); }
        }
        /// <summary>
        /// With no open transaction a savepoint is silently skipped, where SQL Server raises error
        /// 628 for SAVE TRANSACTION outside a transaction.
        /// </summary>
        public void Save(string name) { if (TranCount > 0) PgExec("SAVEPOINT " + Tx.Q(name)); }

        public void Reset(bool keepTransaction = false)
        {
            if (!keepTransaction && TranCount > 0) { TranCount = 0; try { PgExec("ROLLBACK"); } catch { } }
            if (TranCount == 0) try { PgExec("DISCARD TEMP; SELECT pg_advisory_unlock_all()"); } catch { }
            NoCount = XactAbort = false; LastErr = null; ScopeIdentity = null; RowCount = 0;
            if (!string.Equals(Db, LoginDb, StringComparison.OrdinalIgnoreCase)) UseDb(LoginDb, false);
        }

        public void Close() { try { Pg?.Dispose(); } catch { } }
    }

    // ---------- catalog lookups, cached for all sessions; emptied on DDL ----------
    static class Catalog
    {
        public class TableInfo { public uint Oid; public string Identity; public string Orig; }
        static readonly ConcurrentDictionary<string, TableInfo> tables = new ConcurrentDictionary<string, TableInfo>();
        static readonly ConcurrentDictionary<uint, Dictionary<short, string>> cols = new ConcurrentDictionary<uint, Dictionary<short, string>>();
        public static void Invalidate() { tables.Clear(); cols.Clear(); }

        public static TableInfo Table(Session s, string schema, string table)
        {
            if (schema == "pg_temp") return null;
            return tables.GetOrAdd(schema + "." + table, _ =>
            {
                using var c = new NpgsqlCommand(@"SELECT c.oid, (SELECT attname FROM pg_attribute WHERE attrelid = c.oid AND attidentity <> '' AND NOT attisdropped LIMIT 1), obj_description(c.oid, 'pg_class')
                    FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace WHERE n.nspname = $1 AND c.relname = $2", s.Pg);
                c.Parameters.Add(new NpgsqlParameter { Value = schema }); c.Parameters.Add(new NpgsqlParameter { Value = table });
                using var r = c.ExecuteReader();
                if (!r.Read()) return new TableInfo();
                return new TableInfo { Oid = (uint)r.GetValue(0), Identity = r.IsDBNull(1) ? null : r.GetString(1), Orig = r.IsDBNull(2) ? null : r.GetString(2) };
            });
        }
        public static string ColumnComment(Session s, uint oid, short attnum)
        {
            var d = cols.GetOrAdd(oid, _ =>
            {
                var m = new Dictionary<short, string>();
                using var c = new NpgsqlCommand("SELECT attnum, col_description(attrelid, attnum) FROM pg_attribute WHERE attrelid = $1 AND attnum > 0", s.Pg);
                c.Parameters.Add(new NpgsqlParameter { Value = oid, NpgsqlDbType = NpgsqlDbType.Oid });
                using var r = c.ExecuteReader();
                while (r.Read()) if (!r.IsDBNull(1)) m[r.GetInt16(0)] = r.GetString(1);
                return m;
            });
            return d.TryGetValue(attnum, out var v) ? v : null;
        }
        public static string ObjName(Session s, string schema, string table)
        {
            try { var t = Table(s, schema, table); var i = schema.IndexOf("__"); return (i > 0 ? schema.Substring(i + 2) : "dbo") + "." + (t?.Orig ?? table); }
            catch { return "dbo." + table; }
        }
        // PostgreSQL index names carry the table as prefix ("table__ix") since SQL Server's are per table
        public static string IndexName(Session s, string schema, string name)
        {
            try
            {
                var d = s.Scalar(@"SELECT coalesce((SELECT obj_description(c.oid, 'pg_class') FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace WHERE n.nspname = $1 AND c.relname = $2),
                    (SELECT obj_description(k.oid, 'pg_constraint') FROM pg_constraint k JOIN pg_namespace n ON n.oid = k.connamespace WHERE n.nspname = $1 AND k.conname = $2 LIMIT 1))", schema, name);
                if (d is string o) return o;
            }
            catch { }
            var i = name.IndexOf("__");
            return i > 0 ? name.Substring(i + 2) : name;
        }
        public static bool IsPrimaryKey(Session s, string schema, string name)
        {
            try { return Convert.ToInt64(s.Scalar("SELECT count(*) FROM pg_constraint c JOIN pg_namespace n ON n.oid = c.connamespace WHERE n.nspname = $1 AND c.conname = $2 AND c.contype = 'p'", schema, name)) > 0; }
            catch { return false; }
        }
    }
}

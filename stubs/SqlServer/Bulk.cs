// Stands in for SQL Server's bulk copy (what SqlBulkCopy sends): the metadata query it opens with,
// "insert bulk" and the BULK LOAD stream, written into PostgreSQL with COPY.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStub
{
    partial class TdsConn
    {
        string bulkTable; List<string> bulkCols; bool bulkKeepIdentity;

        bool BulkBatch(string sql)
        {
            var m = Regex.Match(sql, @"^\s*select @@trancount;\s*SET FMTONLY ON select \* from (.+?) SET FMTONLY OFF", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (m.Success)
            {
                try
                {
                    var name = m.Groups[1].Value.Trim();
                    var (full, schema, table) = Resolve(name);
                    var rs = S.Run("SELECT * FROM " + full + " WHERE false", null);
                    var ident = Catalog.Table(S, schema, table)?.Identity;
                    Rows(new Rs { Cols = { new Col { Name = "", Oid = 23 } }, Rows = { new object[] { S.TranCount } } });
                    Done(0x11, 0xC1, 1, 0xFD);
                    B(0x81); U16(rs.Cols.Count);
                    foreach (var c in rs.Cols)
                    {
                        var t = Describe(c, rs.Rows, 0); t.Max = t.K == K.Str || t.K == K.Bin;
                        I32(0); U16(c.Name.Equals(ident, StringComparison.OrdinalIgnoreCase) ? 0x11 : 0x09); TypeInfo(t); BVarchar(c.Name);
                    }
                    Done(0x11, 0xC1, 0, 0xFD);
                    var coll = new Rs();
                    foreach (var n in new[] { "colid", "name", "tds_collation_28", "tds_collation_90", "tds_collation_100", "collation_28", "collation_90", "collation_100" })
                        coll.Cols.Add(new Col { Name = n, Oid = n == "colid" ? 23u : 25u });
                    coll.Cols[3].Name = "collation";   // SqlBulkCopy reads the collation name from the fourth column
                    // Every collation value is null here, whereas SQL Server returns the collation
                    // of each character column.
                    for (int i = 0; i < rs.Cols.Count; i++) coll.Rows.Add(new object[] { i + 1, rs.Cols[i].Name, null, null, null, null, null, null });
                    Rows(coll);
                    Done(0x10, 0xC1, coll.Rows.Count, 0xFD);
                }
                catch (SqlErr e) { Error(e); Done(2, 0, 0, 0xFD); }
                return true;
            }
            m = Regex.Match(sql, @"^\s*insert bulk\s+(.+?)\s*\((.*)\)(\s*with\s*\((.*)\))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success) return false;
            try
            {
                bulkTable = Resolve(m.Groups[1].Value).full;
                bulkCols = Regex.Matches(m.Groups[2].Value, @"\[((?:[^\]]|\]\])+)\]\s+[A-Za-z]").Select(x => x.Groups[1].Value.Replace("]]", "]")).ToList();
                // Options other than KEEP_IDENTITY are not read: COPY always checks constraints
                // and fires triggers, while SQL Server's bulk load skips check and foreign key
                // constraints and triggers unless CHECK_CONSTRAINTS or FIRE_TRIGGERS is given, so
                // a row SQL Server would take can fail here with 547.
                bulkKeepIdentity = m.Groups[4].Value.IndexOf("KEEP_IDENTITY", StringComparison.OrdinalIgnoreCase) >= 0;
                Done(0, 0, 0, 0xFD);
            }
            catch (SqlErr e) { Error(e); Done(2, 0, 0, 0xFD); }
            return true;
        }

        (string full, string schema, string table) Resolve(string name)
        {
            var frag = Session.Parse("SELECT * FROM " + name).Batches[0].Statements[0] as Microsoft.SqlServer.TransactSql.ScriptDom.SelectStatement;
            var nt = (Microsoft.SqlServer.TransactSql.ScriptDom.NamedTableReference)((Microsoft.SqlServer.TransactSql.ScriptDom.QuerySpecification)frag.QueryExpression).FromClause.TableReferences[0];
            var tx = new Tx(S);
            var (schema, table) = tx.TableParts(nt.SchemaObject);
            return (tx.Table(nt.SchemaObject), schema, table);
        }

        void BulkLoad(byte[] d)
        {
            var r = new Reader(d);
            long count = 0;
            try
            {
                if (bulkTable == null) throw new SqlErr(4022, "Bulk load data was expected but not sent. The batch will be terminated.");
                if (r.U8() != 0x81) throw new SqlErr(4804, "Bulk load: COLMETADATA expected.");
                int n = r.U16();
                var types = new List<(byte t, K k, string pg, int len, int scale)>();
                var names = new List<string>();
                for (int i = 0; i < n; i++)
                {
                    r.I32(); r.U16();
                    var ti = r.TypeInfoRead();
                    if (ti.t == 0x23 || ti.t == 0x63 || ti.t == 0x22) { int parts = r.U8(); for (int p = 0; p < parts; p++) r.Str(r.U16()); }
                    types.Add(ti); names.Add(r.Str(r.U8()));
                }
                var cols = bulkCols != null && bulkCols.Count == n ? bulkCols : names;
                var sb = new StringBuilder();
                while (r.P < d.Length && d[r.P] == 0xD1)
                {
                    r.U8();
                    for (int i = 0; i < n; i++)
                    {
                        if (i > 0) sb.Append('\t');
                        sb.Append(CopyText(r.ValueRead(types[i])));
                    }
                    sb.Append('\n'); count++;
                }
                var copy = $"COPY {bulkTable} ({string.Join(", ", cols.Select(Tx.Q))}) FROM STDIN";
                Trace(copy + " rows=" + count);
                try
                {
                    using (var w = S.Pg.BeginTextImport(copy)) w.Write(sb.ToString());
                }
                catch (Npgsql.PostgresException e) { throw new SqlErr(e.SqlState == "23505" ? 2627 : e.SqlState == "23503" ? 547 : 4819, "Bulk load failed: " + e.MessageText + " " + e.Detail); }
                S.ResyncIdentity(bulkTable);
                Done(0x10, 0xF0, count, 0xFD);
            }
            catch (SqlErr e) { Error(e); Done(2, 0xF0, 0, 0xFD); }
            finally { bulkTable = null; bulkCols = null; }
        }

        static string CopyText(object v)
        {
            switch (v)
            {
                case null: return "\\N";
                case bool b: return b ? "t" : "f";
                case byte[] bs: return "\\\\x" + Convert.ToHexString(bs);
                case DateTime dt: return dt.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
                case DateTimeOffset o: return o.ToString("yyyy-MM-dd HH:mm:ss.fffffffzzz", CultureInfo.InvariantCulture);
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
            }
            var s = v.ToString();
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }
    }
}

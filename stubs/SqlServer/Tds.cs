// Stands in for SQL Server's network side: the TDS 7.4 protocol as Mono's System.Data.SqlClient speaks it
// (PRELOGIN without encryption, LOGIN7, SQL batch, RPC, transaction manager requests, attention, bulk load),
// answering with SQL Server's tokens and types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStub
{
    partial class TdsConn : IOut
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS
        static readonly DateTime D0 = new DateTime(1, 1, 1), D1900 = new DateTime(1900, 1, 1);
        readonly TcpClient client; readonly NetworkStream ns;
        readonly Session S = new Session();
        int packetSize = 4096; byte packetId;
        MemoryStream ob = new MemoryStream();
        List<RpcParam> rpcParams;
        public TdsConn(TcpClient c) { client = c; ns = c.GetStream(); client.NoDelay = true; }

        // ---------- packets ----------
        (byte type, byte status, byte[] data) ReadMessage()
        {
            var body = new MemoryStream(); byte type = 0, first = 0; bool start = true;
            var h = new byte[8];
            while (true)
            {
                if (!ReadFull(h, 8)) return (0, 0, null);
                int len = (h[2] << 8) | h[3];
                var p = new byte[len - 8];
                if (!ReadFull(p, p.Length)) return (0, 0, null);
                if (start) { type = h[0]; first = h[1]; start = false; }
                body.Write(p, 0, p.Length);
                if ((h[1] & 1) != 0) return (type, first, body.ToArray());
            }
        }
        bool ReadFull(byte[] b, int n)
        {
            int o = 0;
            while (o < n) { int r = ns.Read(b, o, n - o); if (r <= 0) return false; o += r; }
            return true;
        }
        void Flush(byte type = 4)
        {
            var data = ob.ToArray(); ob = new MemoryStream();
            int max = packetSize - 8, off = 0;
            var buf = new MemoryStream();
            do
            {
                int n = Math.Min(max, data.Length - off);
                bool last = off + n >= data.Length;
                buf.WriteByte(type); buf.WriteByte((byte)(last ? 1 : 0));
                buf.WriteByte((byte)((n + 8) >> 8)); buf.WriteByte((byte)(n + 8));
                buf.WriteByte((byte)(S.Spid >> 8)); buf.WriteByte((byte)S.Spid);
                buf.WriteByte(++packetId); buf.WriteByte(0);
                buf.Write(data, off, n);
                off += n;
            } while (off < data.Length);
            var all = buf.ToArray();
            ns.Write(all, 0, all.Length);
        }

        // ---------- token writing ----------
        void B(byte b) => ob.WriteByte(b);
        void U16(int v) { B((byte)v); B((byte)(v >> 8)); }
        void I32(int v) { U16(v & 0xFFFF); U16((v >> 16) & 0xFFFF); }
        void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
        void Bytes(byte[] b) => ob.Write(b, 0, b.Length);
        void BVarchar(string s) { s ??= ""; if (s.Length > 255) s = s.Substring(0, 255); B((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        void UsVarchar(string s) { s ??= ""; U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        byte[] Sub(Action a) { var saved = ob; ob = new MemoryStream(); a(); var r = ob.ToArray(); ob = saved; return r; }

        public void Env(byte type, byte[] nv, byte[] old)
        {
            B(0xE3); U16(3 + nv.Length + old.Length); B(type); B((byte)nv.Length); Bytes(nv); B((byte)old.Length); Bytes(old);
        }
        void EnvStr(byte type, string nv, string old)
        {
            var d = Sub(() => { B(type); BVarchar(nv); BVarchar(old); });
            B(0xE3); U16(d.Length); Bytes(d);
        }
        public void EnvDb(string nv, string old) => EnvStr(1, nv, old);
        void Msg(byte token, int number, byte state, byte cls, string msg)
        {
            // Every message carries a fixed server name, an empty procedure name and line number
            // 1. Real SQL Server reports its own server name, the procedure that raised the
            // message and the line within the batch or procedure.
            var d = Sub(() => { I32(number); B(state); B(cls); UsVarchar(msg.Length > 4000 ? msg.Substring(0, 4000) : msg); BVarchar("TELVILIO-SQL"); BVarchar(""); I32(1); });
            B(token); U16(d.Length); Bytes(d);
        }
        public void Error(SqlErr e) { Log("error " + e.Number + ": " + e.Message); Msg(0xAA, e.Number, e.State, e.Class, e.Message); }
        public void Info(string msg, int number = 0) => Msg(0xAB, number, 1, 0, msg ?? "");
        public void Done(ushort status, int curCmd, long count, byte token) { B(token); U16(status); U16(curCmd); I64(count); }
        public void ReturnStatus(int v) { B(0x79); I32(v); }
        public void ReturnValue(Var v, int ordinal)
        {
            // The TDS type of an output parameter comes from the runtime type of the returned
            // value, or from the incoming parameter's kind when the value is null. Real SQL Server
            // sends the parameter's declared type, so a long returned for an int parameter goes
            // back here as an 8-byte intn.
            var kind = v.Value == null ? rpcParams?.ElementAtOrDefault(ordinal)?.Kind ?? K.Str : KindOf(v.Value);
            B(0xAC); U16(ordinal); BVarchar(v.Name); B(1); I32(0); U16(1);
            var col = new ColT { K = kind, Size = kind == K.Int ? SizeOf(v.Value) : 0, Scale = v.Value is decimal dm ? dm.Scale : 0 };
            TypeInfo(col); Value(col, v.Value);
        }
        static K KindOf(object o) => o switch
        {
            int or long or short or byte => K.Int, bool => K.Bit, decimal => K.Dec, double or float => K.Flt, DateTime => K.Dt2,
            DateTimeOffset => K.Dto, Guid => K.Guid, byte[] => K.Bin, _ => K.Str
        };
        static int SizeOf(object o) => o switch { long _ => 8, short _ => 2, byte _ => 1, _ => 4 };

        public enum K { Int, Bit, Flt, Dec, Dt2, Date, Time, Dto, Guid, Bin, Str }
        class ColT { public K K; public int Size; public int Scale; public bool Max; }

        static ColT Describe(Col c, List<object[]> rows, int i)
        {
            var t = new ColT();
            switch (c.Oid)
            {
                case 20: t.K = K.Int; t.Size = 8; break;
                case 21: t.K = K.Int; t.Size = c.Tiny ? 1 : 2; break;
                case 23: t.K = K.Int; t.Size = 4; break;
                case 26: case 28: t.K = K.Int; t.Size = 8; break;
                case 16: t.K = K.Bit; break;
                case 700: t.K = K.Flt; t.Size = 4; break;
                case 701: t.K = K.Flt; t.Size = 8; break;
                // Decimal columns get the largest scale found in the returned rows, capped at 20,
                // and TypeInfo always gives precision 38. Real SQL Server reports the column's
                // declared precision and scale, while here a numeric(10,2) column with no rows is
                // described as scale 0.
                case 1700: case 790:
                    t.K = K.Dec;
                    foreach (var r in rows) if (r[i] is decimal d) t.Scale = Math.Max(t.Scale, d.Scale);
                    t.Scale = Math.Min(t.Scale, 20);
                    break;
                case 1114: t.K = K.Dt2; break;
                case 1184: t.K = K.Dto; break;
                case 1082: t.K = K.Date; break;
                case 1083: t.K = K.Time; break;
                case 2950: t.K = K.Guid; break;
                case 17: t.K = K.Bin; t.Max = rows.Any(r => r[i] is byte[] b && b.Length > 8000); break;
                // Any other type becomes nvarchar with an 8000-byte limit, or nvarchar(max) once a
                // value exceeds 4000 characters, so a varchar(10) column is described as
                // nvarchar(4000). Real SQL Server sends the declared type, length and collation.
                default: t.K = K.Str; t.Max = rows.Any(r => r[i] != null && Str(r[i]).Length > 4000); break;
            }
            return t;
        }
        static string Str(object o) => o switch
        {
            string s => s, char ch => ch.ToString(), bool b => b ? "1" : "0",
            DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            Array a => "{" + string.Join(",", a.Cast<object>().Select(Str)) + "}",
            _ => o.ToString()
        };

        void TypeInfo(ColT t)
        {
            switch (t.K)
            {
                case K.Int: B(0x26); B((byte)t.Size); break;
                case K.Bit: B(0x68); B(1); break;
                case K.Flt: B(0x6D); B((byte)t.Size); break;
                case K.Dec: B(0x6A); B(17); B(38); B((byte)t.Scale); break;
                case K.Dt2: B(0x2A); B(7); break;
                case K.Dto: B(0x2B); B(7); break;
                case K.Date: B(0x28); break;
                case K.Time: B(0x29); B(7); break;
                case K.Guid: B(0x24); B(16); break;
                case K.Bin: B(0xA5); U16(t.Max ? 0xFFFF : 8000); break;
                case K.Str: B(0xE7); U16(t.Max ? 0xFFFF : 8000); Bytes(Collation); break;
            }
        }
        void Time5(TimeSpan ts) { long v = ts.Ticks; for (int k = 0; k < 5; k++) B((byte)(v >> (8 * k))); }
        void Date3(DateTime d) { int v = (int)(d.Date - D0).TotalDays; B((byte)v); B((byte)(v >> 8)); B((byte)(v >> 16)); }
        void Value(ColT t, object v)
        {
            if (v == null)
            {
                if (t.Max) { I64(-1); return; }
                if (t.K == K.Str || t.K == K.Bin) U16(0xFFFF); else B(0);
                return;
            }
            switch (t.K)
            {
                case K.Int:
                    {
                        long x = v is bool bb ? (bb ? 1 : 0) : Convert.ToInt64(v);
                        B((byte)t.Size); for (int k = 0; k < t.Size; k++) B((byte)(x >> (8 * k)));
                        break;
                    }
                case K.Bit: B(1); B((byte)(v is bool b ? (b ? 1 : 0) : Convert.ToInt64(v) != 0 ? 1 : 0)); break;
                case K.Flt:
                    if (t.Size == 4) { B(4); Bytes(BitConverter.GetBytes(Convert.ToSingle(v))); }
                    else { B(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(v))); }
                    break;
                case K.Dec:
                    {
                        var d = Convert.ToDecimal(v, CultureInfo.InvariantCulture);
                        var s = Math.Abs(d).ToString(CultureInfo.InvariantCulture).Split('.');
                        var frac = (s.Length > 1 ? s[1] : "").PadRight(t.Scale, '0').Substring(0, t.Scale);
                        var m = BigInteger.Parse(s[0] + frac, CultureInfo.InvariantCulture);
                        B(17); B((byte)(d < 0 ? 0 : 1));
                        var mb = m.ToByteArray(); for (int k = 0; k < 16; k++) B(k < mb.Length ? mb[k] : (byte)0);
                        break;
                    }
                case K.Dt2: { var d = (DateTime)v; B(8); Time5(d.TimeOfDay); Date3(d); break; }
                case K.Dto:
                    {
                        // The offset is always written as 0 after conversion to UTC, so a value
                        // stored as 10:00 +02:00 reaches the client as 08:00 +00:00. Real SQL
                        // Server returns the stored offset.
                        var d = v is DateTimeOffset o ? o.UtcDateTime : ((DateTime)v).ToUniversalTime();
                        B(10); Time5(d.TimeOfDay); Date3(d); U16(0); break;
                    }
                case K.Date: { var d = v is DateOnly od ? od.ToDateTime(TimeOnly.MinValue) : (DateTime)v; B(3); Date3(d); break; }
                case K.Time: { var ts = v is TimeSpan x ? x : v is TimeOnly to ? to.ToTimeSpan() : ((DateTime)v).TimeOfDay; B(5); Time5(ts); break; }
                case K.Guid: B(16); Bytes(((Guid)v).ToByteArray()); break;
                case K.Bin: case K.Str:
                    {
                        var bytes = t.K == K.Bin ? (byte[])v : Encoding.Unicode.GetBytes(Str(v));
                        if (t.Max) { I64(bytes.Length); if (bytes.Length > 0) { I32(bytes.Length); Bytes(bytes); } I32(0); }
                        else { U16(bytes.Length); Bytes(bytes); }
                        break;
                    }
            }
        }

        public void Rows(Rs rs)
        {
            if (rs.Cols.Count == 0) return;
            var types = rs.Cols.Select((c, i) => Describe(c, rs.Rows, i)).ToList();
            B(0x81); U16(rs.Cols.Count);
            // Every column is sent with user type 0 and flags 1, which marks it nullable only.
            // Real SQL Server sets the nullable, identity, computed and updateable bits from the
            // column's actual definition.
            for (int i = 0; i < rs.Cols.Count; i++) { I32(0); U16(1); TypeInfo(types[i]); BVarchar(rs.Cols[i].Name); }
            foreach (var r in rs.Rows)
            {
                B(0xD1);
                for (int i = 0; i < r.Length; i++) Value(types[i], r[i]);
            }
        }

        // ---------- requests ----------
        public void Run()
        {
            try
            {
                while (true)
                {
                    var (type, status, data) = ReadMessage();
                    if (data == null) break;
                    S.Out = this;
                    if ((status & 0x18) != 0 && type != 0x10 && type != 0x12) { S.Reset((status & 0x10) != 0); Env(18, new byte[0], new byte[0]); }
                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: if (!Login(data)) return; break;
                        case 0x01:
                            {
                                int off = Headers(data);
                                var sql = Encoding.Unicode.GetString(data, off, data.Length - off);
                                Trace("batch: " + sql);
                                if (!BulkBatch(sql)) { S.Batch(sql); Done(0, 0, 0, 0xFD); }
                                Flush();
                                break;
                            }
                        case 0x03: Rpc(data); Flush(); break;
                        case 0x0E: Tm(data); Flush(); break;
                        case 0x07: BulkLoad(data); Flush(); break;
                        case 0x06: Done(0x20, 0, 0, 0xFD); Flush(); break;
                        default: Log("unknown packet type " + type); return;
                    }
                }
            }
            catch (IOException) { }
            catch (Exception e) { Log("connection ended: " + e); }
            finally { S.Close(); client.Close(); }
        }
        static readonly bool tracing = Environment.GetEnvironmentVariable("TDS_TRACE") != null;
        public static void Trace(string s) { if (tracing) Log(s.Length > 2000 ? s.Substring(0, 2000) : s); }
        public static void Log(string s) => Console.Error.WriteLine("[sqlserver] " + s);

        static int Headers(byte[] d) => d.Length >= 4 && BitConverter.ToInt32(d, 0) is int n && n >= 4 && n <= d.Length && n < 1000 ? n : 0;

        /// <summary>
        /// The client's PRELOGIN payload is never read, and the same fixed options go back whatever
        /// the client asked for. Real SQL Server answers according to the options the client sent.
        /// </summary>
        void PreLogin()
        {
            var opts = new (byte tok, byte[] val)[] { (0, new byte[] { 13, 0, 0x13, 0x9A, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, new byte[0]), (4, new byte[] { 0 }) };
            int off = opts.Length * 5 + 1;
            foreach (var (tok, val) in opts) { B(tok); B((byte)(off >> 8)); B((byte)off); B((byte)(val.Length >> 8)); B((byte)val.Length); off += val.Length; }
            B(0xFF);
            foreach (var (_, val) in opts) Bytes(val);
            Flush();
        }

        /// <summary>
        /// Only the TDS version, packet size, application name and database are read from LOGIN7.
        /// The user name and password are ignored, so any login succeeds, whereas real SQL Server
        /// authenticates and rejects bad credentials with error 18456.
        /// </summary>
        bool Login(byte[] d)
        {
            string Str(int at) { int o = BitConverter.ToUInt16(d, at), n = BitConverter.ToUInt16(d, at + 2); return Encoding.Unicode.GetString(d, o, n * 2); }
            uint tds = BitConverter.ToUInt32(d, 4);
            int ps = BitConverter.ToInt32(d, 8);
            var app = Str(48); var db = Str(68);
            if (db == "") db = "master";
            packetSize = ps >= 512 && ps <= 32767 ? ps : 4096;
            try { S.AppName = app; S.LoginDb = db; S.Open(db); }
            catch (Exception e)
            {
                Msg(0xAA, 4060, 1, 11, $"Cannot open database \"{db}\" requested by the login. The login failed. ({e.Message})");
                Done(2, 0, 0, 0xFD); Flush(); return false;
            }
            EnvDb(db, "master");
            Info($"Changed database context to '{db}'.", 5701);
            var coll = Sub(() => { B(7); B(5); Bytes(Collation); B(0); });
            B(0xE3); U16(coll.Length); Bytes(coll);
            EnvStr(2, "us_english", "");
            var ack = Sub(() =>
            {
                B(1);
                var v = tds >= 0x74000004 || tds < 0x70000000 ? 0x74000004u : tds;
                B((byte)(v >> 24)); B((byte)(v >> 16)); B((byte)(v >> 8)); B((byte)v);
                BVarchar("Microsoft SQL Server"); B(13); B(0); B(0x13); B(0x9A);
            });
            B(0xAD); U16(ack.Length); Bytes(ack);
            EnvStr(4, packetSize.ToString(), "4096");
            Done(0, 0, 0, 0xFD);
            Flush();
            return true;
        }

        void Tm(byte[] d)
        {
            int p = Headers(d);
            int req = BitConverter.ToUInt16(d, p); p += 2;
            Trace("transaction manager request " + req + " trancount " + S.TranCount);
            string Name() { int n = d[p++]; var s = Encoding.Unicode.GetString(d, p, n * 2); p += n * 2; return s; }
            try
            {
                switch (req)
                {
                    case 5: p++; Name(); S.Begin(); break;
                    case 7: Name(); if (S.TranCount > 0) { S.TranCount = 1; S.Commit(); } break;
                    case 8: { var n = Name(); if (S.TranCount > 0) S.Rollback(n == "" ? null : n); break; }
                    case 9: S.Save(Name()); break;
                    default: throw new SqlErr(8509, "Distributed transactions are not supported by this SQL Server stand-in (request " + req + ").");
                }
                Done(0, 0, 0, 0xFD);
            }
            catch (SqlErr e) { Error(e); Done(2, 0, 0, 0xFD); }
            catch (Npgsql.PostgresException e) { Error(new SqlErr(3902, e.MessageText)); Done(2, 0, 0, 0xFD); }
        }

        // ---------- RPC ----------
        class RpcParam { public string Name; public byte Status; public K Kind; public object Value; public string PgType; }

        void Rpc(byte[] d)
        {
            var r = new Reader(d) { P = Headers(d), Rpc = true };
            while (r.P < d.Length)
            {
                string name;
                int nl = r.U16();
                if (nl == 0xFFFF)
                {
                    int id = r.U16();
                    name = id switch { 10 => "sp_executesql", 11 => "sp_prepare", 12 => "sp_execute", 13 => "sp_prepexec", 15 => "sp_unprepare", _ => "sp_proc" + id };
                }
                else name = r.Str(nl);
                r.U16();  // option flags
                var ps = new List<RpcParam>();
                while (r.P < d.Length && d[r.P] != 0xFF && d[r.P] != 0xFE && d[r.P] != 0x80)
                {
                    var p = new RpcParam { Name = r.Str(r.U8()), Status = r.U8() };
                    (p.Kind, p.PgType, p.Value) = r.TypedValue();
                    ps.Add(p);
                }
                if (r.P < d.Length) r.P++;
                rpcParams = ps;
                Trace("rpc " + name + ": " + string.Join(", ", ps.Select(x => x.Name + "=" + (x.Value is string s && s.Length > 2000 ? s.Substring(0, 2000) : x.Value))));
                var args = ps.Select(x => new Session.Arg { Name = x.Name == "" ? null : x.Name, Value = (x.Status & 2) != 0 ? DBNull.Value : x.Value, Output = (x.Status & 1) != 0 }).ToList();
                S.Rpc(name, args);
            }
        }

        public class Reader
        {
            readonly byte[] d; public int P; public bool Rpc;
            public Reader(byte[] data) { d = data; }
            public byte U8() => d[P++];
            public int U16() { int v = BitConverter.ToUInt16(d, P); P += 2; return v; }
            public int I32() { int v = BitConverter.ToInt32(d, P); P += 4; return v; }
            public long I64() { long v = BitConverter.ToInt64(d, P); P += 8; return v; }
            public byte[] Take(int n) { var b = new byte[n]; Array.Copy(d, P, b, 0, n); P += n; return b; }
            public string Str(int chars) => Encoding.Unicode.GetString(Take(chars * 2));
            long LE(int n) { long v = 0; for (int k = 0; k < n; k++) v |= (long)d[P + k] << (8 * k); P += n; return v; }
            byte[] Plp()
            {
                long total = I64();
                if (total == -1) return null;
                var ms = new MemoryStream();
                while (true) { int n = I32(); if (n == 0) break; ms.Write(d, P, n); P += n; }
                return ms.ToArray();
            }
            static DateTime Dt2(long time, int scale, long days) => D0.AddDays(days).AddTicks(time * (long)Math.Pow(10, 7 - scale));

            // TYPE_INFO followed by the value, as a client sends a parameter (or a bulk-load row value with typeinfo known)
            public (K, string, object) TypedValue()
            {
                var ti = TypeInfoRead();
                return (ti.k, ti.pg, ValueRead(ti));
            }
            public (byte t, K k, string pg, int len, int scale) TypeInfoRead()
            {
                byte t = U8();
                switch (t)
                {
                    case 0x1F: return (t, K.Str, "text", 0, 0);
                    case 0x30: return (t, K.Int, "smallint", 1, 0);
                    case 0x32: return (t, K.Bit, "boolean", 1, 0);
                    case 0x34: return (t, K.Int, "smallint", 2, 0);
                    case 0x38: return (t, K.Int, "integer", 4, 0);
                    case 0x7F: return (t, K.Int, "bigint", 8, 0);
                    case 0x3B: return (t, K.Flt, "real", 4, 0);
                    case 0x3E: return (t, K.Flt, "double precision", 8, 0);
                    case 0x3D: case 0x3A: return (t, K.Dt2, "timestamp", t == 0x3D ? 8 : 4, 0);
                    case 0x3C: case 0x7A: return (t, K.Dec, "numeric", t == 0x3C ? 8 : 4, 4);
                    case 0x26: { int n = U8(); return (t, K.Int, n == 8 ? "bigint" : n == 4 ? "integer" : "smallint", n, 0); }
                    case 0x68: U8(); return (t, K.Bit, "boolean", 1, 0);
                    case 0x6D: { int n = U8(); return (t, K.Flt, n == 4 ? "real" : "double precision", n, 0); }
                    case 0x6E: return (t, K.Dec, "numeric", U8(), 4);
                    case 0x6F: return (t, K.Dt2, "timestamp", U8(), 0);
                    case 0x24: return (t, K.Guid, "uuid", U8(), 0);
                    case 0x6A: case 0x6C: { int n = U8(); int prec = U8(); int sc = U8(); return (t, K.Dec, $"numeric({prec},{sc})", n, sc); }
                    case 0x28: return (t, K.Date, "date", 0, 0);
                    case 0x29: return (t, K.Time, "time", 0, U8());
                    case 0x2A: return (t, K.Dt2, "timestamp", 0, U8());
                    case 0x2B: return (t, K.Dto, "timestamptz", 0, U8());
                    case 0xA7: case 0xAF: case 0xE7: case 0xEF: { int n = U16(); P += 5; return (t, K.Str, "text", n, 0); }
                    case 0xA5: case 0xAD: return (t, K.Bin, "bytea", U16(), 0);
                    case 0x23: case 0x63: { int n = I32(); P += 5; return (t, K.Str, "text", n, 0); }
                    case 0x22: return (t, K.Bin, "bytea", I32(), 0);
                    case 0xF1: { if (U8() == 1) { P += U8() * 2; P += U8() * 2; P += U16() * 2; } return (t, K.Str, "text", 0xFFFF, 0); }
                }
                throw new SqlErr(8016, $"The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is incorrect. Type 0x{t:X2} is not supported by this SQL Server stand-in.");
            }
            public object ValueRead((byte t, K k, string pg, int len, int scale) ti)
            {
                var t = ti.t;
                switch (t)
                {
                    case 0x1F: return null;
                    case 0x30: return (short)U8();
                    case 0x32: return U8() != 0;
                    case 0x34: return (short)U16();
                    case 0x38: return I32();
                    case 0x7F: return I64();
                    case 0x3B: return BitConverter.ToSingle(Take(4), 0);
                    case 0x3E: return BitConverter.ToDouble(Take(8), 0);
                    case 0x3D: return Datetime(8);
                    case 0x3A: return Datetime(4);
                    case 0x3C: return Money(8);
                    case 0x7A: return Money(4);
                    case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xF1:
                        {
                            byte[] b;
                            if (ti.len == 0xFFFF) b = Plp(); else { int n = U16(); b = n == 0xFFFF ? null : Take(n); }
                            if (b == null) return null;
                            // Single-byte strings are decoded as Latin-1, and the collation
                            // skipped in TypeInfoRead is ignored. Real SQL Server converts them
                            // with the code page of the collation the client sent.
                            return t == 0xA7 || t == 0xAF ? Encoding.Latin1.GetString(b) : Encoding.Unicode.GetString(b);
                        }
                    case 0xA5: case 0xAD:
                        { if (ti.len == 0xFFFF) return Plp(); int n = U16(); return n == 0xFFFF ? null : Take(n); }
                    case 0x23: case 0x63: case 0x22:
                        {
                            int n;
                            if (Rpc) { n = I32(); if (n == -1) return null; } // RPC parameter: LONGLEN + data
                            else { int tp = U8(); if (tp == 0) return null; P += tp + 8; n = I32(); } // bulk row: textptr, timestamp
                            var b = Take(n);
                            return t == 0x22 ? b : t == 0x63 ? Encoding.Unicode.GetString(b) : (object)Encoding.Latin1.GetString(b);
                        }
                }
                int len = U8();
                if (len == 0) return null;
                switch (t)
                {
                    case 0x26: return len == 1 ? (short)U8() : len == 2 ? (short)U16() : len == 4 ? I32() : (object)I64();
                    case 0x68: return U8() != 0;
                    case 0x6D: return len == 4 ? BitConverter.ToSingle(Take(4), 0) : (object)BitConverter.ToDouble(Take(8), 0);
                    case 0x6E: return Money(len);
                    case 0x6F: return Datetime(len);
                    case 0x24: return new Guid(Take(16));
                    case 0x6A: case 0x6C:
                        {
                            bool pos = U8() == 1;
                            var m = new BigInteger(Take(len - 1).Concat(new byte[] { 0 }).ToArray());
                            var dec = (decimal)m / (decimal)Math.Pow(10, ti.scale);
                            if (ti.scale > 0) dec = decimal.Round(dec, ti.scale);
                            return pos ? dec : -dec;
                        }
                    case 0x28: return D0.AddDays(LE(3));
                    case 0x29: return new TimeSpan(LE(len) * (long)Math.Pow(10, 7 - ti.scale));
                    case 0x2A: { long time = LE(len - 3); return Dt2(time, ti.scale, LE(3)); }
                    case 0x2B:
                        {
                            long time = LE(len - 5); long days = LE(3); int off = (short)U16();
                            return new DateTimeOffset(Dt2(time, ti.scale, days).AddMinutes(off), TimeSpan.FromMinutes(off));
                        }
                }
                throw new SqlErr(8016, "Unsupported parameter value.");
            }
            DateTime Datetime(int len)
            {
                if (len == 4) { int days = U16(), mins = U16(); return D1900.AddDays(days).AddMinutes(mins); }
                int dd = I32(); uint ticks = (uint)I32();
                return D1900.AddDays(dd).AddTicks((long)Math.Round(ticks * 10000.0 / 3) * 10);   // 1/300 s, to the microsecond PostgreSQL keeps
            }
            decimal Money(int len)
            {
                if (len == 4) return I32() / 10000m;
                long hi = (uint)I32(), lo = (uint)I32();
                return ((hi << 32) | lo) / 10000m;
            }
        }
    }
}

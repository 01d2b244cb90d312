// Stands in for Microsoft SQL Server (the server TELVILIO's connection strings name on 127.0.0.1:1433).
// A TDS listener for Mono's System.Data.SqlClient that hands every statement on to PostgreSQL:
// ScriptDom parses the T-SQL, Tx writes it as PostgreSQL, Npgsql runs it.
//
// Usage: SqlServerStub [--port 1433] [--pg "Host=127.0.0.1;Username=tds;Password=tds;Database=telvilio"]
//                      [--schema DIR]... [--reset]
//
// Databases: every SQL Server database is a schema of the one PostgreSQL database, named in lower case
// (TELVILIO_OBSATO -> telvilio_obsato); dbo is that schema, any other SQL Server schema S of database D is
// "d__s" (Hangfire's [HangFire] in TELVILIO_HANGFIRE -> telvilio_hangfire__hangfire).
//
// Schema scripts: at start the *.sql files of the --schema folders are applied in file-name order. A script is
// T-SQL with batches split by GO lines; it names its database with `USE [DB]` (optionally after
// `CREATE DATABASE [DB]`) in its first batch, and may USE another database later. Each script runs in one
// PostgreSQL transaction: one that fails is rolled back and reported on stderr, and the server starts all the
// same. Foreign keys are added at the end of each script, so tables may come in any order. The scripts' hash is
// kept in tds.meta: when the scripts change (or with --reset) every database is dropped and all are applied
// again; otherwise the data stays from one start to the next.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Npgsql;

namespace SqlServerStub
{
    class LogOut : IOut
    {
        public int Errors;
        public void Rows(Rs rs) { }
        public void Done(ushort status, int curCmd, long count, byte token) { }
        public void Error(SqlErr e) { Errors++; Console.Error.WriteLine($"[sqlserver]   error {e.Number}: {e.Message}"); }
        public void Info(string msg, int number = 0) { if (number == 0) Console.Error.WriteLine("[sqlserver]   " + msg); }
        public void Env(byte type, byte[] n, byte[] o) { }
        public void EnvDb(string n, string o) { }
        public void ReturnStatus(int v) { }
        public void ReturnValue(Var v, int ordinal) { }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            int port = 1433; bool reset = false;
            var schemas = new List<string>();
            Session.PgConnString = Environment.GetEnvironmentVariable("TDS_PG") ?? "Host=127.0.0.1;Username=tds;Password=tds;Database=telvilio";
            for (int i = 0; i < args.Length; i++)
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--pg": Session.PgConnString = args[++i]; break;
                    case "--schema": schemas.Add(args[++i]); break;
                    case "--reset": reset = true; break;
                    default: Console.Error.WriteLine("unknown argument " + args[i]); return 2;
                }
            var csb = new NpgsqlConnectionStringBuilder(Session.PgConnString) { Enlist = false, MaxPoolSize = 200, IncludeErrorDetail = true };
            Session.PgConnString = csb.ConnectionString;
            try
            {
                var files = schemas.Where(Directory.Exists).SelectMany(d => Directory.GetFiles(d, "*.sql").OrderBy(Path.GetFileName, StringComparer.Ordinal)).ToList();
                foreach (var d in schemas.Where(d => !Directory.Exists(d))) Console.Error.WriteLine("[sqlserver] no schema folder " + d);
                var hash = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(
                    string.Join("\n", files.Select(f => Path.GetFileName(f) + ":" + File.ReadAllText(f))))));
                if (Prepare(reset, hash)) ApplyScripts(files, hash);
            }
            catch (Exception e) { Console.Error.WriteLine("[sqlserver] cannot prepare PostgreSQL: " + e.Message); return 1; }

            foreach (var sig in new[] { System.Runtime.InteropServices.PosixSignal.SIGTERM, System.Runtime.InteropServices.PosixSignal.SIGINT })
                System.Runtime.InteropServices.PosixSignalRegistration.Create(sig, _ => Environment.Exit(0));
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start(100);
            Console.Error.WriteLine($"[sqlserver] listening on 127.0.0.1:{port}, PostgreSQL {csb.Host}/{csb.Database}");
            while (true)
            {
                var c = listener.AcceptTcpClient();
                new Thread(() => new TdsConn(c).Run()) { IsBackground = true }.Start();
            }
        }

        // Returns whether the schema scripts are to be applied (the database is new, was reset, or the scripts changed).
        static bool Prepare(bool reset, string hash)
        {
            using var c = new NpgsqlConnection(Session.PgConnString);
            c.Open();
            void Exec(string sql) { using var cmd = new NpgsqlCommand(sql, c) { CommandTimeout = 0 }; cmd.ExecuteNonQuery(); }
            string Meta(string k) { try { using var cmd = new NpgsqlCommand($"SELECT v FROM tds.meta WHERE k = '{k}'", c); return cmd.ExecuteScalar() as string; } catch (PostgresException) { return null; } }
            var applied = Meta("scripts");
            if (applied != hash) { if (applied != null) Console.Error.WriteLine("[sqlserver] the schema scripts changed: starting from empty databases"); reset = true; }
            if (reset)
            {
                var names = new List<string>();
                using (var cmd = new NpgsqlCommand("SELECT nspname FROM pg_namespace WHERE nspname NOT LIKE 'pg\\_%' AND nspname NOT IN ('information_schema', 'public', 'sys', 'tds_is')", c))
                using (var r = cmd.ExecuteReader()) while (r.Read()) names.Add(r.GetString(0));
                foreach (var n in names) Exec($"DROP SCHEMA {Tx.Q(n)} CASCADE");
                Console.Error.WriteLine("[sqlserver] dropped " + names.Count + " schemas");
            }
            if (Meta("compat") != Compat.Version)
            {
                Exec("DROP SCHEMA IF EXISTS sys CASCADE; DROP SCHEMA IF EXISTS tds_is CASCADE");
                Exec(Compat.Sql);
                Exec($"INSERT INTO tds.meta VALUES ('compat', '{Compat.Version}') ON CONFLICT (k) DO UPDATE SET v = EXCLUDED.v");
            }
            return Meta("scripts") != hash;
        }

        static void ApplyScripts(List<string> files, string hash)
        {
            int failed = 0;
            foreach (var file in files)
            {
                var name = Path.GetFileName(file);
                var log = new LogOut();
                var s = new Session { ScriptMode = true, Out = log, LoginDb = "master" };
                try
                {
                    s.Open("master");
                    Console.Error.WriteLine("[sqlserver] applying " + file);
                    s.PgExec("BEGIN");
                    s.Deferred = new List<string>();
                    s.Batch(File.ReadAllText(file));
                    if (log.Errors == 0)
                        foreach (var fk in s.Deferred)
                            try { s.PgExec(fk); } catch (PostgresException e) { log.Error(new SqlErr(1767, e.MessageText + " in: " + fk)); break; }
                    if (log.Errors > 0) { s.PgExec("ROLLBACK"); failed++; Console.Error.WriteLine($"[sqlserver] {name} failed and was rolled back"); continue; }
                    s.PgExec("COMMIT");
                }
                catch (Exception e) { failed++; Console.Error.WriteLine($"[sqlserver] {name}: {e.Message}"); try { s.PgExec("ROLLBACK"); } catch { } }
                finally { s.Close(); Catalog.Invalidate(); Session.ForgetProcs(); }
            }
            if (failed == 0)
            {
                using var c = new NpgsqlConnection(Session.PgConnString);
                c.Open();
                using var cmd = new NpgsqlCommand($"INSERT INTO tds.meta VALUES ('scripts', '{hash}') ON CONFLICT (k) DO UPDATE SET v = EXCLUDED.v", c);
                cmd.ExecuteNonQuery();
            }
        }
    }
}

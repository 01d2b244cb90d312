// Stands in for SQL Server's built-in behaviour inside PostgreSQL: the case-insensitive collation, bit/int
// comparisons, T-SQL functions (LIKE patterns, DATEDIFF, CHARINDEX, OBJECT_ID, ...), int-typed SUM and the
// catalog views sys.* and INFORMATION_SCHEMA.* of the current database (setting tds.db).
namespace SqlServerStub
{
    /// <summary>
    /// Several functions differ from SQL Server's: tds.datediff counts days for any part other than
    /// the spelled-out names it lists, where SQL Server also takes abbreviations such as mm or yy
    /// and rejects unknown parts; tds.isnumeric gives 0 for strings such as '$' or '-' that
    /// ISNUMERIC accepts; tds.space and tds.stuff never give NULL, though SPACE does for a negative
    /// count and STUFF for a start or length out of range; tds.quotename does not give NULL for
    /// input over 128 characters as QUOTENAME does; tds.rand draws a new value per row, while
    /// RAND() in a query is evaluated once.
    /// </summary>
    static class Compat
    {
        public const string Version = "11";
        /// <summary>
        /// The catalog views differ from SQL Server's: type ids in sys.columns are PostgreSQL type
        /// oids, not SQL Server system type ids; max_length there is the declared character length,
        /// while SQL Server gives bytes, and COL_LENGTH here doubles it for every character column,
        /// as SQL Server does only for nchar and nvarchar; index_id is the index's oid and heaps
        /// get no index row; create_date and modify_date are the query's own time; sysprocesses
        /// always reports dbid 1; SCHEMA_NAME() is always dbo and SERVERPROPERTY answers fixed
        /// values; FILEPROPERTY reports no log space used.
        /// </summary>
        public const string Sql = @"
CREATE SCHEMA IF NOT EXISTS tds;
CREATE SCHEMA IF NOT EXISTS sys;
CREATE SCHEMA IF NOT EXISTS tds_is;
DO $$BEGIN CREATE COLLATION tds.ci (provider = icu, locale = 'und-u-ks-level2', deterministic = false); EXCEPTION WHEN duplicate_object THEN NULL; END$$;
CREATE TABLE IF NOT EXISTS tds.procs(schema_name text, name text, src text, PRIMARY KEY (schema_name, name));
CREATE TABLE IF NOT EXISTS tds.meta(k text PRIMARY KEY, v text);
UPDATE pg_cast SET castcontext = 'a' WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype;

CREATE OR REPLACE FUNCTION tds.db() RETURNS text STABLE LANGUAGE sql AS $f$SELECT coalesce(nullif(current_setting('tds.db', true), ''), 'master')$f$;
CREATE OR REPLACE FUNCTION tds.tobit(boolean) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT $1';
CREATE OR REPLACE FUNCTION tds.tobit(integer) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT $1 <> 0';
CREATE OR REPLACE FUNCTION tds.tobit(bigint) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT $1 <> 0';
CREATE OR REPLACE FUNCTION tds.tobit(numeric) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT $1 <> 0';
CREATE OR REPLACE FUNCTION tds.tobit(double precision) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT $1 <> 0';
CREATE OR REPLACE FUNCTION tds.tobit(text) RETURNS boolean IMMUTABLE LANGUAGE sql AS $f$SELECT CASE WHEN lower(trim($1)) IN ('1','true') THEN true WHEN lower(trim($1)) IN ('0','false') THEN false ELSE ($1::numeric <> 0) END$f$;
CREATE OR REPLACE FUNCTION tds.b_eq_i(boolean, integer) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT $1 = ($2 <> 0)';
CREATE OR REPLACE FUNCTION tds.i_eq_b(integer, boolean) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT ($1 <> 0) = $2';
CREATE OR REPLACE FUNCTION tds.b_ne_i(boolean, integer) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT $1 <> ($2 <> 0)';
CREATE OR REPLACE FUNCTION tds.i_ne_b(integer, boolean) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT ($1 <> 0) <> $2';
CREATE OR REPLACE FUNCTION tds.ts_add(timestamp, integer) RETURNS timestamp IMMUTABLE LANGUAGE sql AS 'SELECT $1 + $2 * interval ''1 day''';
CREATE OR REPLACE FUNCTION tds.ts_sub(timestamp, integer) RETURNS timestamp IMMUTABLE LANGUAGE sql AS 'SELECT $1 - $2 * interval ''1 day''';
DO $$BEGIN
  CREATE OPERATOR tds.= (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = tds.b_eq_i);
  CREATE OPERATOR tds.= (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = tds.i_eq_b);
  CREATE OPERATOR tds.<> (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = tds.b_ne_i);
  CREATE OPERATOR tds.<> (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = tds.i_ne_b);
  CREATE OPERATOR tds.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = pg_catalog.textcat);
  CREATE OPERATOR tds.+ (LEFTARG = timestamp, RIGHTARG = integer, FUNCTION = tds.ts_add);
  CREATE OPERATOR tds.- (LEFTARG = timestamp, RIGHTARG = integer, FUNCTION = tds.ts_sub);
  CREATE AGGREGATE tds.sum(integer) (SFUNC = int4pl, STYPE = integer);
  CREATE AGGREGATE tds.sum(bigint) (SFUNC = int8pl, STYPE = bigint);
EXCEPTION WHEN duplicate_function OR duplicate_object THEN NULL; END$$;

-- T-SQL LIKE pattern (%, _, [set], [^set], ESCAPE) as an anchored regular expression
CREATE OR REPLACE FUNCTION tds.like_re(p text, esc text) RETURNS text IMMUTABLE LANGUAGE plpgsql AS $f$
DECLARE r text := '^'; i int := 1; n int; c text; j int;
BEGIN
  IF p IS NULL THEN RETURN NULL; END IF;
  p := p COLLATE ""C""; n := length(p);
  WHILE i <= n LOOP
    c := substr(p, i, 1);
    IF esc IS NOT NULL AND c = esc AND i < n THEN
      i := i + 1; r := r || regexp_replace(substr(p, i, 1) COLLATE ""C"", '([.^$*+?()\[\]{}|\\-])', '\\\1', 'g');
    ELSIF c = '%' THEN r := r || '.*';
    ELSIF c = '_' THEN r := r || '.';
    ELSIF c = '[' THEN
      j := strpos(substr(p, i + 2) COLLATE ""C"", ']');
      IF j = 0 THEN r := r || '\[';
      ELSE r := r || '[' || pg_catalog.replace(substr(p, i + 1, j) COLLATE ""C"", '\', '\\') || ']'; i := i + j + 1;
      END IF;
    ELSE r := r || regexp_replace(c COLLATE ""C"", '([.^$*+?()\[\]{}|\\])', '\\\1', 'g');
    END IF;
    i := i + 1;
  END LOOP;
  RETURN r || '$';
END$f$;

CREATE OR REPLACE FUNCTION tds.datediff(part text, a timestamp, b timestamp) RETURNS integer IMMUTABLE LANGUAGE sql AS $f$
SELECT (CASE part
  WHEN 'year' THEN extract(year FROM b) - extract(year FROM a)
  WHEN 'quarter' THEN (extract(year FROM b) * 4 + extract(quarter FROM b)) - (extract(year FROM a) * 4 + extract(quarter FROM a))
  WHEN 'month' THEN (extract(year FROM b) * 12 + extract(month FROM b)) - (extract(year FROM a) * 12 + extract(month FROM a))
  WHEN 'week' THEN ((b::date - extract(dow FROM b)::int) - (a::date - extract(dow FROM a)::int)) / 7
  WHEN 'hour' THEN floor(extract(epoch FROM date_trunc('hour', b) - date_trunc('hour', a)) / 3600)
  WHEN 'minute' THEN floor(extract(epoch FROM date_trunc('minute', b) - date_trunc('minute', a)) / 60)
  WHEN 'second' THEN floor(extract(epoch FROM date_trunc('second', b) - date_trunc('second', a)))
  WHEN 'millisecond' THEN floor(extract(epoch FROM date_trunc('milliseconds', b) - date_trunc('milliseconds', a)) * 1000)
  ELSE b::date - a::date END)::int $f$;
CREATE OR REPLACE FUNCTION tds.charindex(sub text, s text, start integer DEFAULT 1) RETURNS integer IMMUTABLE LANGUAGE sql AS $f$
SELECT CASE WHEN coalesce(start, 1) <= 1 THEN strpos(lower(s) COLLATE ""C"", lower(sub) COLLATE ""C"")
  ELSE (SELECT CASE WHEN x = 0 THEN 0 ELSE x + start - 1 END FROM (SELECT strpos(lower(substr(s, start)) COLLATE ""C"", lower(sub) COLLATE ""C"") AS x) q) END $f$;
CREATE OR REPLACE FUNCTION tds.replace(s text, a text, b text) RETURNS text IMMUTABLE LANGUAGE sql AS $f$
SELECT regexp_replace(s COLLATE ""C"", regexp_replace(a COLLATE ""C"", '([.^$*+?()\[\]{}|\\-])', '\\\1', 'g'), pg_catalog.replace(b COLLATE ""C"", '\', '\\'), 'gi') $f$;
CREATE OR REPLACE FUNCTION tds.round(x double precision, n integer) RETURNS double precision IMMUTABLE LANGUAGE sql AS 'SELECT round($1::numeric, $2)::double precision';
CREATE OR REPLACE FUNCTION tds.isnumeric(x text) RETURNS integer IMMUTABLE LANGUAGE sql AS $f$SELECT CASE WHEN x ~ '^\s*[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?\s*$' THEN 1 ELSE 0 END$f$;
CREATE OR REPLACE FUNCTION tds.space(n integer) RETURNS text IMMUTABLE LANGUAGE sql AS $f$SELECT repeat(' ', n)$f$;
CREATE OR REPLACE FUNCTION tds.square(x double precision) RETURNS double precision IMMUTABLE LANGUAGE sql AS 'SELECT $1 * $1';
CREATE OR REPLACE FUNCTION tds.stuff(s text, st integer, len integer, ins text) RETURNS text IMMUTABLE LANGUAGE sql AS 'SELECT overlay($1 placing $4 from $2 for $3)';
CREATE OR REPLACE FUNCTION tds.datefromparts(y integer, m integer, d integer) RETURNS date IMMUTABLE LANGUAGE sql AS 'SELECT make_date($1, $2, $3)';
-- a value as SQL Server's datetime holds it: whole 1/300 s (as Session reads datetime parameters)
CREATE OR REPLACE FUNCTION tds.dt(t timestamp) RETURNS timestamp IMMUTABLE LANGUAGE sql AS $f$
SELECT date_trunc('second', t) + round(round((extract(microseconds FROM t) % 1000000) * 0.0003) * 10000 / 3.0) * interval '1 microsecond' $f$;
CREATE OR REPLACE FUNCTION tds.rand() RETURNS double precision VOLATILE LANGUAGE sql AS 'SELECT random()';
CREATE OR REPLACE FUNCTION tds.serverproperty(p text) RETURNS text STABLE LANGUAGE sql AS $f$
SELECT CASE lower(p) WHEN 'productversion' THEN '13.0.5026.0' WHEN 'engineedition' THEN '3' WHEN 'edition' THEN 'Developer Edition (64-bit)'
  WHEN 'productlevel' THEN 'SP2' WHEN 'servername' THEN 'localhost' WHEN 'collation' THEN 'SQL_Latin1_General_CP1_CI_AS' ELSE NULL END $f$;
CREATE OR REPLACE FUNCTION tds.schema_of(name text, db text, OUT sch text, OUT rel text) IMMUTABLE LANGUAGE plpgsql AS $f$
DECLARE parts text[]; n int;
BEGIN
  parts := string_to_array(pg_catalog.replace(pg_catalog.replace(name COLLATE ""C"", '[', ''), ']', ''), '.');
  n := array_length(parts, 1);
  rel := lower(parts[n]);
  sch := lower(coalesce(CASE WHEN n >= 3 AND parts[n - 2] <> '' THEN parts[n - 2] END, db));
  IF n >= 2 AND lower(parts[n - 1]) NOT IN ('dbo', '') THEN sch := sch || '__' || lower(parts[n - 1]); END IF;
END$f$;
CREATE OR REPLACE FUNCTION tds.object_id(name text, db text) RETURNS integer STABLE LANGUAGE plpgsql AS $f$
DECLARE s text; rl text; r int;
BEGIN
  IF name IS NULL THEN RETURN NULL; END IF;
  SELECT sch, rel INTO s, rl FROM tds.schema_of(name, db);
  IF rl LIKE '#%' THEN SELECT c.oid::int INTO r FROM pg_class c WHERE c.relname = rl AND c.relnamespace = pg_my_temp_schema(); RETURN r; END IF;
  SELECT c.oid::int INTO r FROM pg_class c JOIN pg_namespace ns ON ns.oid = c.relnamespace WHERE ns.nspname = s AND (c.relname = rl OR c.relname = '' || rl);
  IF r IS NULL THEN SELECT hashtext(p.schema_name || '.' || p.name) INTO r FROM tds.procs p WHERE p.schema_name = s AND p.name = rl; END IF;
  IF r IS NULL THEN SELECT c.oid::int INTO r FROM pg_constraint c JOIN pg_namespace ns ON ns.oid = c.connamespace WHERE ns.nspname = s AND c.conname = rl LIMIT 1; END IF;
  IF r IS NULL THEN SELECT c.oid::int INTO r FROM pg_class c JOIN pg_namespace ns ON ns.oid = c.relnamespace WHERE ns.nspname = s AND c.relkind = 'i' AND lower(obj_description(c.oid, 'pg_class')) = rl LIMIT 1; END IF;
  RETURN r;
END$f$;
CREATE OR REPLACE FUNCTION tds.col_length(tbl text, col text, db text) RETURNS integer STABLE LANGUAGE sql AS $f$
SELECT CASE WHEN a.atttypmod > 0 THEN (a.atttypmod - 4) * 2 ELSE greatest(a.attlen, -1)::int END
FROM pg_attribute a WHERE a.attrelid = tds.object_id(tbl, db) AND a.attname = lower(col) AND NOT a.attisdropped $f$;

CREATE OR REPLACE VIEW sys.schemas AS
  SELECT n.oid::int AS schema_id, (CASE WHEN n.nspname = tds.db() THEN 'dbo' ELSE substr(n.nspname, length(tds.db()) + 3) END)::text COLLATE tds.ci AS name, 1 AS principal_id, n.nspname::text AS pg_name
  FROM pg_namespace n WHERE n.nspname = tds.db() OR n.nspname LIKE tds.db() || '\_\_%';
CREATE OR REPLACE VIEW sys.objects AS
  SELECT c.oid::int AS object_id, coalesce(obj_description(c.oid, 'pg_class'), c.relname)::text COLLATE tds.ci AS name, s.schema_id, 0 AS parent_object_id,
    (CASE c.relkind WHEN 'v' THEN 'V' ELSE 'U' END)::text COLLATE tds.ci AS type,
    (CASE c.relkind WHEN 'v' THEN 'VIEW' ELSE 'USER_TABLE' END)::text COLLATE tds.ci AS type_desc, now()::timestamp AS create_date, now()::timestamp AS modify_date, false AS is_ms_shipped
  FROM pg_class c JOIN sys.schemas s ON s.schema_id = c.relnamespace::int WHERE c.relkind IN ('r', 'v', 'p')
  UNION ALL
  SELECT hashtext(p.schema_name || '.' || p.name), p.name::text COLLATE tds.ci, s.schema_id, 0, 'P', 'SQL_STORED_PROCEDURE', now()::timestamp, now()::timestamp, false
  FROM tds.procs p JOIN sys.schemas s ON s.pg_name = p.schema_name
  UNION ALL
  SELECT k.oid::int, k.conname::text COLLATE tds.ci, s.schema_id, k.conrelid::int, (CASE k.contype WHEN 'p' THEN 'PK' WHEN 'u' THEN 'UQ' WHEN 'f' THEN 'F' ELSE 'C' END),
    (CASE k.contype WHEN 'p' THEN 'PRIMARY_KEY_CONSTRAINT' WHEN 'u' THEN 'UNIQUE_CONSTRAINT' WHEN 'f' THEN 'FOREIGN_KEY_CONSTRAINT' ELSE 'CHECK_CONSTRAINT' END), now()::timestamp, now()::timestamp, false
  FROM pg_constraint k JOIN sys.schemas s ON s.schema_id = k.connamespace::int;
CREATE OR REPLACE VIEW sys.tables AS SELECT * FROM sys.objects WHERE type = 'U';
CREATE OR REPLACE VIEW sys.views AS SELECT * FROM sys.objects WHERE type = 'V';
CREATE OR REPLACE VIEW sys.procedures AS SELECT * FROM sys.objects WHERE type = 'P';
CREATE OR REPLACE VIEW sys.columns AS
  SELECT a.attrelid::int AS object_id, coalesce(split_part(col_description(a.attrelid, a.attnum), '|', 1), a.attname)::text COLLATE tds.ci AS name,
    a.attnum::int AS column_id, a.atttypid::int AS system_type_id, a.atttypid::int AS user_type_id,
    (CASE WHEN a.atttypmod > 0 THEN a.atttypmod - 4 ELSE a.attlen END)::int AS max_length, NOT a.attnotnull AS is_nullable, a.attidentity <> '' AS is_identity, false AS is_computed
  FROM pg_attribute a JOIN sys.objects o ON o.object_id = a.attrelid::int WHERE a.attnum > 0 AND NOT a.attisdropped;
CREATE OR REPLACE VIEW sys.indexes AS
  SELECT i.indrelid::int AS object_id, coalesce(obj_description(c.oid, 'pg_class'), c.relname)::text COLLATE tds.ci AS name, i.indexrelid::int AS index_id,
    (CASE WHEN i.indisprimary THEN 1 ELSE 2 END) AS type, i.indisunique AS is_unique, i.indisprimary AS is_primary_key, false AS is_disabled
  FROM pg_index i JOIN pg_class c ON c.oid = i.indexrelid JOIN sys.objects o ON o.object_id = i.indrelid::int AND o.type IN ('U', 'V');
CREATE OR REPLACE VIEW sys.key_constraints AS SELECT * FROM sys.objects WHERE type IN ('PK', 'UQ');
CREATE OR REPLACE VIEW sys.foreign_keys AS SELECT * FROM sys.objects WHERE type = 'F';
CREATE OR REPLACE VIEW sys.sysprocesses AS
  SELECT a.pid AS spid, 1 AS dbid, (CASE a.state WHEN 'active' THEN 'runnable' WHEN 'idle' THEN 'sleeping' ELSE 'background' END)::text COLLATE tds.ci AS status,
    (CASE WHEN a.state LIKE 'idle in transaction%' OR a.xact_start IS NOT NULL AND a.state = 'active' THEN 1 ELSE 0 END)::smallint AS open_tran
  FROM pg_stat_activity a WHERE a.datname = current_database() AND a.backend_type = 'client backend';
-- one data file (type 0) and one log file per database; FILEPROPERTY(name, 'SpaceUsed') in 8 KB pages of its tables
CREATE OR REPLACE VIEW sys.database_files AS SELECT 1 AS file_id, tds.db()::text COLLATE tds.ci AS name, 0 AS type UNION ALL SELECT 2, tds.db() || '_log', 1;
CREATE OR REPLACE FUNCTION tds.fileproperty(f text, p text) RETURNS integer STABLE LANGUAGE sql AS $f$
SELECT CASE WHEN lower(p) <> 'spaceused' THEN NULL WHEN right(f, 4) = '_log' THEN 0 ELSE (SELECT (coalesce(sum(pg_total_relation_size(c.oid)), 0) / 8192)::int
  FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace WHERE c.relkind = 'r' AND (n.nspname = tds.db() OR n.nspname LIKE tds.db() || '\_\_%')) END $f$;
CREATE OR REPLACE FUNCTION tds.quotename(s text, q text DEFAULT '[') RETURNS text IMMUTABLE LANGUAGE sql AS $f$
SELECT CASE WHEN q = '[' OR q = ']' THEN '[' || pg_catalog.replace(s, ']', ']]') || ']' ELSE q || pg_catalog.replace(s, q, q || q) || q END $f$;
CREATE OR REPLACE FUNCTION tds.schema_name(id integer) RETURNS text STABLE LANGUAGE sql AS 'SELECT name::text FROM sys.schemas WHERE schema_id = $1';
CREATE OR REPLACE FUNCTION tds.schema_name() RETURNS text STABLE LANGUAGE sql AS $f$SELECT 'dbo'::text$f$;
CREATE OR REPLACE VIEW sys.databases AS
  SELECT n.oid::int AS database_id, n.nspname::text COLLATE tds.ci AS name, 130 AS compatibility_level, 'ONLINE'::text AS state_desc, false AS is_read_committed_snapshot_on
  FROM pg_namespace n WHERE n.nspname NOT LIKE 'pg\_%' AND n.nspname NOT IN ('information_schema', 'tds', 'sys', 'public', 'tds_is') AND n.nspname NOT LIKE '%\_\_%';
CREATE OR REPLACE VIEW tds_is.tables AS
  SELECT tds.db()::text COLLATE tds.ci AS table_catalog, s.name AS table_schema, o.name AS table_name, (CASE o.type WHEN 'U' THEN 'BASE TABLE' ELSE 'VIEW' END)::text AS table_type
  FROM sys.objects o JOIN sys.schemas s ON s.schema_id = o.schema_id WHERE o.type IN ('U', 'V');
CREATE OR REPLACE VIEW tds_is.columns AS
  SELECT tds.db()::text COLLATE tds.ci AS table_catalog, s.name AS table_schema, o.name AS table_name, c.name AS column_name, c.column_id AS ordinal_position,
    (CASE WHEN c.is_nullable THEN 'YES' ELSE 'NO' END)::text AS is_nullable, format_type(c.system_type_id::oid, NULL)::text AS data_type
  FROM sys.columns c JOIN sys.objects o ON o.object_id = c.object_id JOIN sys.schemas s ON s.schema_id = o.schema_id;
CREATE OR REPLACE VIEW tds_is.routines AS
  SELECT tds.db()::text COLLATE tds.ci AS routine_catalog, s.name AS routine_schema, o.name AS routine_name, 'PROCEDURE'::text AS routine_type
  FROM sys.objects o JOIN sys.schemas s ON s.schema_id = o.schema_id WHERE o.type = 'P';
";
    }
}

-- What the T-SQL of CommonUtil.DBHelper reads, on PostgreSQL: SQL Server's catalog views and functions.
-- The stand-in runs this on each database it serves, and sets search_path to public, sys. Idempotent.
CREATE SCHEMA IF NOT EXISTS sys;
CREATE EXTENSION IF NOT EXISTS citext SCHEMA sys;
SET search_path = public, sys;

CREATE OR REPLACE VIEW sys.sysobjects AS
SELECT c.oid::int AS id, c.relname::citext AS name,
       (CASE c.relkind WHEN 'r' THEN 'U' ELSE 'V' END)::citext AS xtype,
       (CASE c.relkind WHEN 'r' THEN 'U' ELSE 'V' END)::citext AS type, 0 AS parent_obj
  FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
 WHERE n.nspname = 'public' AND c.relkind IN ('r', 'v')
UNION ALL
SELECT p.oid::int, p.proname::citext, 'P'::citext, 'P'::citext, 0
  FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace
 WHERE n.nspname = 'public'
UNION ALL
SELECT k.oid::int, k.conname::citext, 'PK'::citext, 'K'::citext, k.conrelid::int
  FROM pg_constraint k JOIN pg_namespace n ON n.oid = k.connamespace
 WHERE n.nspname = 'public' AND k.contype = 'p';

CREATE OR REPLACE VIEW sys.syscolumns AS
SELECT a.attrelid::int AS id, a.attnum::int AS colid, a.attnum::int AS colorder, a.attname::citext AS name,
       a.atttypid::int AS xtype,
       (CASE WHEN a.attlen > 0 THEN a.attlen WHEN a.atttypmod > 4 THEN a.atttypmod - 4 ELSE -1 END)::int AS length,
       (CASE WHEN a.attnotnull THEN 0 ELSE 1 END) AS isnullable,
       COALESCE(d.oid::int, 0) AS cdefault
  FROM pg_attribute a
  JOIN pg_class c ON c.oid = a.attrelid
  JOIN pg_namespace n ON n.oid = c.relnamespace AND n.nspname = 'public'
  LEFT JOIN pg_attrdef d ON d.adrelid = a.attrelid AND d.adnum = a.attnum
 WHERE a.attnum > 0 AND NOT a.attisdropped;

CREATE OR REPLACE VIEW sys.systypes AS
SELECT t.oid::int AS xtype,
       (CASE t.typname WHEN 'varchar' THEN 'nvarchar' WHEN 'int4' THEN 'int' WHEN 'int8' THEN 'bigint'
            WHEN 'int2' THEN 'smallint' WHEN 'bool' THEN 'bit' WHEN 'timestamp' THEN 'datetime'
            WHEN 'bytea' THEN 'image' WHEN 'float8' THEN 'float' WHEN 'float4' THEN 'real'
            WHEN 'bpchar' THEN 'char' ELSE t.typname END)::citext AS name
  FROM pg_type t;

CREATE OR REPLACE VIEW sys.extended_properties AS
SELECT d.objoid::int AS major_id, d.objsubid AS minor_id, 'MS_Description'::citext AS name, d.description AS value
  FROM pg_description d
 WHERE d.classoid = 'pg_class'::regclass AND d.objsubid > 0;

-- defaults as SQL Server writes them: ('abc'), ((0)), (getdate())
CREATE OR REPLACE VIEW sys.syscomments AS
SELECT d.oid::int AS id,
       (CASE WHEN e ~ '^-?[0-9.]+$' THEN '((' || e || '))'
             WHEN lower(e) IN ('now()', 'current_timestamp', 'localtimestamp') THEN '(getdate())'
             ELSE '(' || e || ')' END) AS text
  FROM (SELECT oid, regexp_replace(pg_get_expr(adbin, adrelid), '^\(?(.*?)\)?::[a-z ]+$', '\1') AS e FROM pg_attrdef) d;

-- indid counts within its table, as SQL Server's does: 1 for the primary key or the CLUSTERed index, 2 on for the others
CREATE OR REPLACE VIEW sys.sysindexes AS
SELECT i.indrelid::int AS id, (CASE WHEN i.indisprimary OR i.indisclustered THEN 1
            ELSE 1 + row_number() OVER (PARTITION BY i.indrelid, i.indisprimary OR i.indisclustered ORDER BY i.indexrelid) END)::int AS indid,
       c.relname::citext AS name, i.indexrelid AS oid
  FROM pg_index i JOIN pg_class c ON c.oid = i.indexrelid;

CREATE OR REPLACE VIEW sys.sysindexkeys AS
SELECT x.id, x.indid, k.colid::int AS colid
  FROM sys.sysindexes x JOIN pg_index i ON i.indexrelid = x.oid, unnest(i.indkey) AS k(colid);

CREATE OR REPLACE FUNCTION sys.object_id(name text) RETURNS int
  AS 'SELECT to_regclass(name)::oid::int' LANGUAGE sql STABLE;
CREATE OR REPLACE FUNCTION sys.objectproperty(id int, property text) RETURNS int
  AS 'SELECT CASE WHEN lower(property) = ''isusertable'' THEN (SELECT count(*)::int FROM pg_class WHERE oid = id AND relkind = ''r'') END'
  LANGUAGE sql STABLE;
CREATE OR REPLACE FUNCTION sys.isnull(anyelement, anyelement) RETURNS anyelement
  AS 'SELECT coalesce($1, $2)' LANGUAGE sql IMMUTABLE;
CREATE OR REPLACE FUNCTION sys.getdate() RETURNS timestamp AS 'SELECT localtimestamp' LANGUAGE sql STABLE;
CREATE OR REPLACE FUNCTION sys.scope_identity() RETURNS bigint AS 'SELECT lastval()' LANGUAGE sql;
CREATE OR REPLACE FUNCTION sys.datalength(text) RETURNS int AS 'SELECT octet_length($1)' LANGUAGE sql IMMUTABLE;

-- + on strings, and the implicit conversions from text that SQL Server makes on assignment
DO $$
DECLARE target text;
BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = '+' AND oprleft = 'text'::regtype AND oprright = 'text'::regtype) THEN
    CREATE OPERATOR sys.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
  END IF;
  FOREACH target IN ARRAY ARRAY['smallint', 'integer', 'bigint', 'double precision', 'real', 'numeric', 'boolean',
                                'timestamp without time zone', 'date'] LOOP
    IF NOT EXISTS (SELECT 1 FROM pg_cast WHERE castsource = 'text'::regtype AND casttarget = target::regtype) THEN
      EXECUTE format('CREATE CAST (text AS %s) WITH INOUT AS ASSIGNMENT', target);
    END IF;
    IF NOT EXISTS (SELECT 1 FROM pg_cast WHERE castsource = 'varchar'::regtype AND casttarget = target::regtype) THEN
      EXECUTE format('CREATE CAST (varchar AS %s) WITH INOUT AS ASSIGNMENT', target);
    END IF;
  END LOOP;
END $$;

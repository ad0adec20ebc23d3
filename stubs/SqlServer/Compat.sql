-- SQL Server stand-in: objects each PostgreSQL database gets so that rewritten T-SQL runs on it (run on every first use).
CREATE SCHEMA IF NOT EXISTS tsql;
CREATE EXTENSION IF NOT EXISTS citext;
CREATE TABLE IF NOT EXISTS tsql.procedures (name citext PRIMARY KEY, params text NOT NULL, body text NOT NULL);
CREATE TABLE IF NOT EXISTS tsql.names (lower_name text PRIMARY KEY, name text NOT NULL);
-- bit columns are boolean: let 0/1 compare with and be stored in them, as SQL Server does
UPDATE pg_cast SET castcontext = 'i' WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype AND castcontext <> 'i';
-- '+' joins strings
DO $$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = '+' AND oprleft = 'text'::regtype AND oprright = 'text'::regtype) THEN
    CREATE OPERATOR public.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
  END IF;
END $$;
CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp(3) LANGUAGE sql VOLATILE AS 'SELECT clock_timestamp()::timestamp(3)';
CREATE OR REPLACE FUNCTION scope_identity() RETURNS numeric LANGUAGE plpgsql VOLATILE AS $$ BEGIN RETURN lastval(); EXCEPTION WHEN others THEN RETURN NULL; END $$;
CREATE OR REPLACE FUNCTION replicate(text, integer) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT repeat($1, $2)';
-- functions the framework's query keywords (#Replicate#, #Round#, #PatIndex#, #IsNumeric#) name
CREATE OR REPLACE FUNCTION round(double precision, integer) RETURNS numeric LANGUAGE sql IMMUTABLE AS 'SELECT round($1::numeric, $2)';
CREATE OR REPLACE FUNCTION patindex(text, text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN left($1, 1) <> '%' THEN (CASE WHEN $2 LIKE $1 THEN 1 ELSE 0 END)
    ELSE COALESCE((SELECT min(i) FROM generate_series(1, length($2)) i WHERE substr($2, i) LIKE substr($1, 2)), 0) END $$;
CREATE OR REPLACE FUNCTION isnumeric(text) RETURNS integer LANGUAGE sql IMMUTABLE
  AS $$SELECT CASE WHEN $1 ~ '^\s*[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?\s*$' THEN 1 ELSE 0 END$$;
CREATE OR REPLACE FUNCTION isnumeric(anyelement) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT CASE WHEN $1 IS NULL THEN 0 ELSE 1 END';
DROP FUNCTION IF EXISTS object_id(text, text);
CREATE FUNCTION object_id(text, text DEFAULT NULL) RETURNS integer LANGUAGE sql STABLE AS $$
  SELECT COALESCE(
    (SELECT c.oid::integer FROM pg_class c WHERE c.oid = to_regclass(quote_ident(lower(o.n)))),
    (SELECT -abs(hashtext(lower(p.name::text))) FROM tsql.procedures p WHERE p.name = o.n::citext),
    (SELECT min(f.oid)::integer FROM pg_proc f JOIN pg_namespace s ON s.oid = f.pronamespace WHERE s.nspname = 'public' AND f.proname = lower(o.n)))
  FROM (SELECT regexp_replace(replace(replace($1, '[', ''), ']', ''), '^.*\.', '') AS n) o
$$;
-- catalog look-ups (INFORMATION_SCHEMA, sysobjects, sys.*): names compare without case, schema public is dbo
DROP VIEW IF EXISTS tsql.sys_types, tsql.sys_assemblies, tsql.sys_assembly_types, tsql.columns, tsql.tables, tsql.sys_objects, tsql.sys_tables, tsql.sys_indexes, tsql.sysobjects;
CREATE VIEW tsql.columns AS
  SELECT table_catalog::citext AS table_catalog, (CASE WHEN table_schema = 'public' THEN 'dbo' ELSE table_schema END)::citext AS table_schema,
         table_name::citext AS table_name, column_name::citext AS column_name, ordinal_position::integer AS ordinal_position,
         column_default::text AS column_default, is_nullable::citext AS is_nullable, data_type::citext AS data_type,
         character_maximum_length::integer AS character_maximum_length, numeric_precision::integer AS numeric_precision, numeric_scale::integer AS numeric_scale
  FROM information_schema.columns WHERE table_schema NOT IN ('pg_catalog', 'information_schema', 'tsql');
CREATE VIEW tsql.tables AS
  SELECT table_catalog::citext AS table_catalog, (CASE WHEN table_schema = 'public' THEN 'dbo' ELSE table_schema END)::citext AS table_schema,
         table_name::citext AS table_name, (CASE WHEN table_type = 'VIEW' THEN 'VIEW' ELSE 'BASE TABLE' END)::citext AS table_type
  FROM information_schema.tables WHERE table_schema NOT IN ('pg_catalog', 'information_schema', 'tsql');
CREATE VIEW tsql.sysobjects AS
  SELECT c.relname::citext AS name, c.oid::integer AS id, (CASE c.relkind WHEN 'v' THEN 'V' ELSE 'U' END)::citext AS xtype,
         (CASE c.relkind WHEN 'v' THEN 'V' ELSE 'U' END)::citext AS type
  FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace WHERE n.nspname = 'public' AND c.relkind IN ('r', 'v', 'p')
  UNION ALL SELECT p.name, -abs(hashtext(lower(p.name::text))), 'P'::citext, 'P'::citext FROM tsql.procedures p;
CREATE VIEW tsql.sys_objects AS SELECT name, id AS object_id, type FROM tsql.sysobjects;
CREATE VIEW tsql.sys_tables AS SELECT name, id AS object_id FROM tsql.sysobjects WHERE type = 'U';
CREATE VIEW tsql.sys_indexes AS
  SELECT i.relname::citext AS name, x.indrelid::integer AS object_id, x.indisprimary AS is_primary_key, x.indisunique AS is_unique
  FROM pg_index x JOIN pg_class i ON i.oid = x.indexrelid JOIN pg_namespace n ON n.oid = i.relnamespace WHERE n.nspname = 'public';
-- SqlConnection.GetSchema("DataTypes") (NHibernate reads the reserved words through it) lists CLR and table types: there are none
CREATE VIEW tsql.sys_assemblies AS SELECT NULL::text AS name, 0 AS assembly_id WHERE false;
CREATE VIEW tsql.sys_assembly_types AS SELECT NULL::text AS assembly_class, false AS is_nullable, false AS is_fixed_length, 0 AS max_length, 0 AS assembly_id WHERE false;
CREATE VIEW tsql.sys_types AS SELECT NULL::text AS name, false AS is_nullable, 0 AS max_length, false AS is_table_type WHERE false;
CREATE OR REPLACE FUNCTION assemblyproperty(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT NULL::text';
-- INFORMATION_SCHEMA columns come back in upper case, as on SQL Server
INSERT INTO tsql.names SELECT lower(n), n FROM unnest(ARRAY['TABLE_CATALOG', 'TABLE_SCHEMA', 'TABLE_NAME', 'COLUMN_NAME', 'ORDINAL_POSITION', 'COLUMN_DEFAULT',
  'IS_NULLABLE', 'DATA_TYPE', 'CHARACTER_MAXIMUM_LENGTH', 'NUMERIC_PRECISION', 'NUMERIC_SCALE', 'TABLE_TYPE']) n ON CONFLICT DO NOTHING;

// Stand-in for SQL Server (see README): the objects every database gets from the model database,
// and the server's own tables in master.
namespace SqlServer.Engine
{
    /// <summary>The PostgreSQL scripts behind SQL Server's system objects.</summary>
    internal static class Catalog
    {
        /// <summary>Run in the model database that every new database is copied from.</summary>
        public const string ModelScript = @"
CREATE SCHEMA IF NOT EXISTS dbo;
CREATE SCHEMA IF NOT EXISTS sys;
CREATE SCHEMA IF NOT EXISTS tsql;
CREATE SCHEMA IF NOT EXISTS ""INFORMATION_SCHEMA"";
DO $$ BEGIN CREATE EXTENSION IF NOT EXISTS pgstattuple SCHEMA public; EXCEPTION WHEN OTHERS THEN NULL; END $$;
DO $$ BEGIN UPDATE pg_catalog.pg_cast SET castcontext = 'a' WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype; EXCEPTION WHEN OTHERS THEN NULL; END $$;

CREATE SEQUENCE tsql.rowversion_seq;
CREATE SEQUENCE tsql.object_seq START 1000000000;
CREATE FUNCTION tsql.next_rowversion() RETURNS bytea LANGUAGE sql VOLATILE AS $f$ SELECT int8send(nextval('tsql.rowversion_seq')) $f$;
CREATE FUNCTION tsql.rowversion_trigger() RETURNS trigger LANGUAGE plpgsql AS $f$
BEGIN
  NEW := jsonb_populate_record(NEW, jsonb_build_object(TG_ARGV[0], tsql.next_rowversion()::text));
  RETURN NEW;
END $f$;

CREATE FUNCTION tsql.bool_eq_int(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = ($2 <> 0)';
CREATE FUNCTION tsql.bool_ne_int(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 <> ($2 <> 0)';
CREATE FUNCTION tsql.int_eq_bool(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT ($1 <> 0) = $2';
CREATE FUNCTION tsql.int_ne_bool(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT ($1 <> 0) <> $2';
CREATE OPERATOR public.= (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = tsql.bool_eq_int);
CREATE OPERATOR public.<> (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = tsql.bool_ne_int);
CREATE OPERATOR public.= (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = tsql.int_eq_bool);
CREATE OPERATOR public.<> (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = tsql.int_ne_bool);
CREATE OPERATOR public.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = pg_catalog.textcat);
CREATE FUNCTION tsql.bytea_cat(bytea, bytea) RETURNS bytea LANGUAGE sql IMMUTABLE AS 'SELECT $1 || $2';
CREATE OPERATOR public.+ (LEFTARG = bytea, RIGHTARG = bytea, FUNCTION = tsql.bytea_cat);

CREATE FUNCTION tsql.datalength(text) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT 2 * length($1)';
CREATE FUNCTION tsql.datalength(bytea) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT octet_length($1)';
CREATE FUNCTION tsql.datalength(anyelement) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT octet_length($1::text)';
CREATE FUNCTION tsql.charindex(text, text, integer DEFAULT 1) RETURNS integer LANGUAGE sql IMMUTABLE AS
  'SELECT CASE WHEN strpos(substr($2, greatest($3, 1)), $1) = 0 THEN 0 ELSE strpos(substr($2, greatest($3, 1)), $1) + greatest($3, 1) - 1 END';
CREATE FUNCTION tsql.datediff(text, timestamp, timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $f$
SELECT CASE lower($1)
  WHEN 'year' THEN extract(year FROM $3)::int - extract(year FROM $2)::int
  WHEN 'yy' THEN extract(year FROM $3)::int - extract(year FROM $2)::int
  WHEN 'month' THEN (extract(year FROM $3)::int - extract(year FROM $2)::int) * 12 + extract(month FROM $3)::int - extract(month FROM $2)::int
  WHEN 'mm' THEN (extract(year FROM $3)::int - extract(year FROM $2)::int) * 12 + extract(month FROM $3)::int - extract(month FROM $2)::int
  WHEN 'day' THEN ($3::date - $2::date)
  WHEN 'dd' THEN ($3::date - $2::date)
  WHEN 'd' THEN ($3::date - $2::date)
  WHEN 'hour' THEN floor(extract(epoch FROM date_trunc('hour', $3)) / 3600 - extract(epoch FROM date_trunc('hour', $2)) / 3600)::int
  WHEN 'hh' THEN floor(extract(epoch FROM date_trunc('hour', $3)) / 3600 - extract(epoch FROM date_trunc('hour', $2)) / 3600)::int
  WHEN 'minute' THEN floor(extract(epoch FROM date_trunc('minute', $3)) / 60 - extract(epoch FROM date_trunc('minute', $2)) / 60)::int
  WHEN 'mi' THEN floor(extract(epoch FROM date_trunc('minute', $3)) / 60 - extract(epoch FROM date_trunc('minute', $2)) / 60)::int
  WHEN 'n' THEN floor(extract(epoch FROM date_trunc('minute', $3)) / 60 - extract(epoch FROM date_trunc('minute', $2)) / 60)::int
  WHEN 'second' THEN floor(extract(epoch FROM date_trunc('second', $3)) - extract(epoch FROM date_trunc('second', $2)))::int
  WHEN 'ss' THEN floor(extract(epoch FROM date_trunc('second', $3)) - extract(epoch FROM date_trunc('second', $2)))::int
  WHEN 's' THEN floor(extract(epoch FROM date_trunc('second', $3)) - extract(epoch FROM date_trunc('second', $2)))::int
  WHEN 'millisecond' THEN floor(extract(epoch FROM date_trunc('milliseconds', $3)) * 1000 - extract(epoch FROM date_trunc('milliseconds', $2)) * 1000)::int
  WHEN 'ms' THEN floor(extract(epoch FROM date_trunc('milliseconds', $3)) * 1000 - extract(epoch FROM date_trunc('milliseconds', $2)) * 1000)::int
END $f$;

-- A T-SQL multi-part name ([a].[b], a.b, ""a"".b) split into its parts.
CREATE FUNCTION tsql.parse_name(p text) RETURNS text[] LANGUAGE sql IMMUTABLE AS $f$
SELECT array_agg(replace(coalesce(m[1], m[2], m[3]), ']]', ']'))
FROM regexp_matches(p, '\[((?:[^\]]|\]\])*)\]|""([^""]*)""|([^.\[\]""]+)', 'g') AS m $f$;

CREATE TABLE tsql.procedures (object_id integer PRIMARY KEY DEFAULT nextval('tsql.object_seq'), schema_name text NOT NULL, name text NOT NULL, type text NOT NULL DEFAULT 'P', definition text NOT NULL, create_date timestamp(3) NOT NULL DEFAULT LOCALTIMESTAMP, modify_date timestamp(3) NOT NULL DEFAULT LOCALTIMESTAMP);
CREATE UNIQUE INDEX ON tsql.procedures (lower(schema_name), lower(name));
CREATE TABLE tsql.principals (principal_id integer PRIMARY KEY, name text NOT NULL, type text NOT NULL, type_desc text NOT NULL, sid bytea, login_name text, default_schema_name text, is_fixed_role boolean NOT NULL DEFAULT false, create_date timestamp(3) NOT NULL DEFAULT LOCALTIMESTAMP);
CREATE UNIQUE INDEX ON tsql.principals (lower(name));
CREATE SEQUENCE tsql.principal_seq START 5;
INSERT INTO tsql.principals (principal_id, name, type, type_desc, sid, default_schema_name, is_fixed_role) VALUES
 (0, 'public', 'R', 'DATABASE_ROLE', '\x01050000000000090400000083741b006749c04ba943c02702f2a762', NULL, false),
 (1, 'dbo', 'S', 'SQL_USER', '\x01', 'dbo', false),
 (2, 'guest', 'S', 'SQL_USER', '\x00', 'guest', false),
 (3, 'INFORMATION_SCHEMA', 'S', 'SQL_USER', NULL, NULL, false),
 (4, 'sys', 'S', 'SQL_USER', NULL, NULL, false),
 (16384, 'db_owner', 'R', 'DATABASE_ROLE', '\x01050000000000090400000000000000000000000000000000400000', NULL, true),
 (16385, 'db_accessadmin', 'R', 'DATABASE_ROLE', '\x01050000000000090400000000000000000000000000000001400000', NULL, true),
 (16386, 'db_securityadmin', 'R', 'DATABASE_ROLE', '\x01050000000000090400000000000000000000000000000002400000', NULL, true),
 (16387, 'db_ddladmin', 'R', 'DATABASE_ROLE', '\x01050000000000090400000000000000000000000000000003400000', NULL, true),
 (16389, 'db_backupoperator', 'R', 'DATABASE_ROLE', '\x01050000000000090400000000000000000000000000000005400000', NULL, true),
 (16390, 'db_datareader', 'R', 'DATABASE_ROLE', '\x01050000000000090400000000000000000000000000000006400000', NULL, true),
 (16391, 'db_datawriter', 'R', 'DATABASE_ROLE', '\x01050000000000090400000000000000000000000000000007400000', NULL, true),
 (16392, 'db_denydatareader', 'R', 'DATABASE_ROLE', '\x01050000000000090400000000000000000000000000000008400000', NULL, true),
 (16393, 'db_denydatawriter', 'R', 'DATABASE_ROLE', '\x01050000000000090400000000000000000000000000000009400000', NULL, true);
CREATE TABLE tsql.role_members (role_principal_id integer NOT NULL, member_principal_id integer NOT NULL, PRIMARY KEY (role_principal_id, member_principal_id));
INSERT INTO tsql.role_members VALUES (16384, 1);
CREATE TABLE tsql.extended_properties (class integer NOT NULL, major_id integer NOT NULL, minor_id integer NOT NULL, name text NOT NULL, value text, PRIMARY KEY (class, major_id, minor_id, name));

CREATE VIEW sys.schemas AS
SELECT n.nspname::text AS name, n.oid::int AS schema_id, CASE WHEN n.nspname = 'sys' THEN 4 ELSE 1 END AS principal_id
FROM pg_namespace n
WHERE n.nspname NOT LIKE 'pg\_%' AND n.nspname NOT IN ('information_schema', 'tsql', 'public');

CREATE VIEW sys.objects AS
SELECT c.oid::int AS object_id, c.relname::text AS name, c.relnamespace::int AS schema_id, 0 AS principal_id, 0 AS parent_object_id,
       CASE c.relkind WHEN 'v' THEN 'V' ELSE 'U' END::text AS type,
       CASE c.relkind WHEN 'v' THEN 'VIEW' ELSE 'USER_TABLE' END::text AS type_desc,
       LOCALTIMESTAMP(3) AS create_date, LOCALTIMESTAMP(3) AS modify_date, false AS is_ms_shipped, false AS is_published, false AS is_schema_published
FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
WHERE c.relkind IN ('r', 'v', 'p') AND n.nspname NOT LIKE 'pg\_%' AND n.nspname NOT IN ('information_schema', 'tsql', 'sys', 'public', 'INFORMATION_SCHEMA')
UNION ALL
SELECT con.oid::int, con.conname::text, con.connamespace::int, 0, con.conrelid::int,
       CASE con.contype WHEN 'p' THEN 'PK' WHEN 'u' THEN 'UQ' WHEN 'f' THEN 'F' ELSE 'C' END::text,
       CASE con.contype WHEN 'p' THEN 'PRIMARY_KEY_CONSTRAINT' WHEN 'u' THEN 'UNIQUE_CONSTRAINT' WHEN 'f' THEN 'FOREIGN_KEY_CONSTRAINT' ELSE 'CHECK_CONSTRAINT' END::text,
       LOCALTIMESTAMP(3), LOCALTIMESTAMP(3), false, false, false
FROM pg_constraint con JOIN pg_namespace n ON n.oid = con.connamespace
WHERE con.contype IN ('p', 'u', 'f', 'c') AND con.conrelid <> 0 AND n.nspname NOT LIKE 'pg\_%' AND n.nspname NOT IN ('information_schema', 'tsql', 'sys', 'public', 'INFORMATION_SCHEMA')
UNION ALL
SELECT p.object_id, p.name, n.oid::int, 0, 0, p.type,
       CASE p.type WHEN 'P' THEN 'SQL_STORED_PROCEDURE' WHEN 'FN' THEN 'SQL_SCALAR_FUNCTION' ELSE 'SQL_TRIGGER' END::text,
       p.create_date, p.modify_date, false, false, false
FROM tsql.procedures p JOIN pg_namespace n ON n.nspname = p.schema_name;

CREATE VIEW sys.all_objects AS SELECT * FROM sys.objects;
CREATE VIEW sys.sysobjects AS SELECT name, object_id AS id, rtrim(type) AS xtype, schema_id AS uid, parent_object_id AS parent_obj, create_date AS crdate, rtrim(type) AS type FROM sys.objects;
CREATE VIEW sys.tables AS SELECT o.*, false AS is_memory_optimized, 0 AS lob_data_space_id, false AS is_tracked_by_cdc, 0 AS max_column_id_used FROM sys.objects o WHERE o.type = 'U';
CREATE VIEW sys.views AS SELECT o.* FROM sys.objects o WHERE o.type = 'V';
CREATE VIEW sys.procedures AS SELECT o.* FROM sys.objects o WHERE o.type = 'P';
CREATE VIEW sys.key_constraints AS SELECT o.*, 0 AS unique_index_id, false AS is_system_named FROM sys.objects o WHERE o.type IN ('PK', 'UQ');
CREATE VIEW sys.foreign_keys AS
SELECT o.*, con.confrelid::int AS referenced_object_id, false AS is_disabled, false AS is_not_trusted,
       CASE con.confdeltype WHEN 'c' THEN 1 WHEN 'n' THEN 2 WHEN 'd' THEN 3 ELSE 0 END AS delete_referential_action,
       CASE con.confupdtype WHEN 'c' THEN 1 WHEN 'n' THEN 2 WHEN 'd' THEN 3 ELSE 0 END AS update_referential_action
FROM sys.objects o JOIN pg_constraint con ON con.oid::int = o.object_id WHERE o.type = 'F';
CREATE VIEW sys.check_constraints AS SELECT o.*, pg_get_constraintdef(con.oid) AS definition FROM sys.objects o JOIN pg_constraint con ON con.oid::int = o.object_id WHERE o.type = 'C';
CREATE VIEW sys.default_constraints AS
SELECT (d.oid::int) AS object_id, ('DF_' || c.relname || '_' || a.attname)::text AS name, c.relnamespace::int AS schema_id, c.oid::int AS parent_object_id, a.attnum::int AS parent_column_id, 'D'::text AS type, 'DEFAULT_CONSTRAINT'::text AS type_desc, pg_get_expr(d.adbin, d.adrelid) AS definition
FROM pg_attrdef d JOIN pg_class c ON c.oid = d.adrelid JOIN pg_attribute a ON a.attrelid = d.adrelid AND a.attnum = d.adnum JOIN pg_namespace n ON n.oid = c.relnamespace
WHERE n.nspname NOT LIKE 'pg\_%' AND n.nspname NOT IN ('information_schema', 'tsql', 'sys', 'public', 'INFORMATION_SCHEMA');

CREATE FUNCTION tsql.system_type_id(t oid) RETURNS integer LANGUAGE sql STABLE AS $f$
SELECT CASE (SELECT coalesce(nullif(typbasetype, 0), oid) FROM pg_type WHERE oid = t)
  WHEN 'integer'::regtype THEN 56 WHEN 'bigint'::regtype THEN 127 WHEN 'smallint'::regtype THEN 52 WHEN 'boolean'::regtype THEN 104
  WHEN 'text'::regtype THEN 231 WHEN 'character varying'::regtype THEN 231 WHEN 'character'::regtype THEN 239 WHEN 'bytea'::regtype THEN 165
  WHEN 'uuid'::regtype THEN 36 WHEN 'timestamp without time zone'::regtype THEN 42 WHEN 'timestamp with time zone'::regtype THEN 43
  WHEN 'date'::regtype THEN 40 WHEN 'time without time zone'::regtype THEN 41 WHEN 'numeric'::regtype THEN 108
  WHEN 'double precision'::regtype THEN 62 WHEN 'real'::regtype THEN 59 ELSE 231 END $f$;

CREATE VIEW sys.columns AS
SELECT a.attrelid::int AS object_id, a.attname::text AS name, a.attnum::int AS column_id,
       tsql.system_type_id(a.atttypid) AS system_type_id, tsql.system_type_id(a.atttypid) AS user_type_id,
       CASE WHEN a.atttypid = 'character varying'::regtype AND a.atttypmod > 0 THEN ((a.atttypmod - 4) * 2)
            WHEN a.atttypid = 'character'::regtype AND a.atttypmod > 0 THEN ((a.atttypmod - 4) * 2)
            WHEN a.attlen > 0 THEN a.attlen ELSE -1 END::smallint AS max_length,
       CASE WHEN a.atttypid = 'numeric'::regtype AND a.atttypmod > 0 THEN ((a.atttypmod - 4) >> 16) ELSE 0 END::smallint AS precision,
       CASE WHEN a.atttypid = 'numeric'::regtype AND a.atttypmod > 0 THEN ((a.atttypmod - 4) & 65535) ELSE 0 END::smallint AS scale,
       NOT a.attnotnull AS is_nullable, a.attidentity <> '' AS is_identity, a.attgenerated <> '' AS is_computed, false AS is_rowguidcol,
       NULL::text AS collation_name
FROM pg_attribute a JOIN pg_class c ON c.oid = a.attrelid JOIN pg_namespace n ON n.oid = c.relnamespace
WHERE a.attnum > 0 AND NOT a.attisdropped AND c.relkind IN ('r', 'v', 'p', 'c') AND n.nspname NOT LIKE 'pg\_%' AND n.nspname NOT IN ('information_schema', 'tsql', 'sys', 'public', 'INFORMATION_SCHEMA');
CREATE VIEW sys.all_columns AS SELECT * FROM sys.columns;
CREATE VIEW sys.identity_columns AS SELECT * FROM sys.columns WHERE is_identity;

CREATE VIEW sys.indexes AS
SELECT i.indrelid::int AS object_id, ic.relname::text AS name,
       (row_number() OVER (PARTITION BY i.indrelid ORDER BY i.indisprimary DESC, i.indexrelid))::int AS index_id,
       CASE WHEN i.indisprimary THEN 1 ELSE 2 END::smallint AS type,
       CASE WHEN i.indisprimary THEN 'CLUSTERED' ELSE 'NONCLUSTERED' END::text AS type_desc,
       i.indisunique AS is_unique, i.indisprimary AS is_primary_key,
       EXISTS (SELECT 1 FROM pg_constraint con WHERE con.conindid = i.indexrelid AND con.contype = 'u') AS is_unique_constraint,
       false AS is_disabled, false AS is_hypothetical, i.indpred IS NOT NULL AS has_filter, 1 AS data_space_id, 0::smallint AS fill_factor,
       i.indexrelid AS pg_index_oid
FROM pg_index i JOIN pg_class ic ON ic.oid = i.indexrelid JOIN pg_class c ON c.oid = i.indrelid JOIN pg_namespace n ON n.oid = c.relnamespace
WHERE c.relkind IN ('r', 'p') AND n.nspname NOT LIKE 'pg\_%' AND n.nspname NOT IN ('information_schema', 'tsql', 'sys', 'public', 'INFORMATION_SCHEMA');

CREATE VIEW sys.index_columns AS
SELECT i.indrelid::int AS object_id, x.index_id, k.ord::int AS index_column_id, k.attnum::int AS column_id, k.ord::smallint AS key_ordinal, false AS is_descending_key, (k.ord > i.indnkeyatts) AS is_included_column
FROM pg_index i JOIN sys.indexes x ON x.pg_index_oid = i.indexrelid
CROSS JOIN LATERAL unnest(i.indkey::int2[]) WITH ORDINALITY AS k(attnum, ord);

CREATE VIEW sys.types AS
SELECT t.name, t.system_type_id, t.system_type_id AS user_type_id, 4 AS schema_id, 1 AS principal_id, t.max_length::smallint AS max_length, 0::smallint AS precision, 0::smallint AS scale, true AS is_nullable, false AS is_user_defined, false AS is_assembly_type, false AS is_table_type
FROM (VALUES ('bigint', 127, 8), ('binary', 173, 8000), ('bit', 104, 1), ('char', 175, 8000), ('date', 40, 3), ('datetime', 61, 8), ('datetime2', 42, 8), ('datetimeoffset', 43, 10),
  ('decimal', 106, 17), ('float', 62, 8), ('image', 34, 16), ('int', 56, 4), ('money', 60, 8), ('nchar', 239, 8000), ('ntext', 99, 16), ('numeric', 108, 17), ('nvarchar', 231, 8000),
  ('real', 59, 4), ('smalldatetime', 58, 4), ('smallint', 52, 2), ('smallmoney', 122, 4), ('sql_variant', 98, 8016), ('sysname', 231, 256), ('text', 35, 16), ('time', 41, 5),
  ('timestamp', 189, 8), ('tinyint', 48, 1), ('uniqueidentifier', 36, 16), ('varbinary', 165, 8000), ('varchar', 167, 8000), ('xml', 241, -1)) AS t(name, system_type_id, max_length)
UNION ALL
SELECT CASE WHEN t.typtype = 'c' THEN left(t.typname, -length('$tabletype')) ELSE t.typname END::text, CASE WHEN t.typtype = 'c' THEN 243 ELSE tsql.system_type_id(t.oid) END, t.oid::int, t.typnamespace::int, 1, -1::smallint, 0::smallint, 0::smallint, true, true, false, t.typtype = 'c'
FROM pg_type t JOIN pg_namespace n ON n.oid = t.typnamespace
LEFT JOIN pg_class c ON c.oid = t.typrelid
WHERE (t.typtype = 'd' OR (t.typtype = 'c' AND c.relkind = 'c' AND t.typname LIKE '%$tabletype')) AND n.nspname NOT LIKE 'pg\_%' AND n.nspname NOT IN ('information_schema', 'tsql', 'sys', 'public', 'INFORMATION_SCHEMA');
CREATE VIEW sys.table_types AS SELECT *, user_type_id AS type_table_object_id FROM sys.types WHERE is_table_type;

CREATE VIEW sys.database_principals AS
SELECT name, principal_id, type, type_desc, default_schema_name, create_date, create_date AS modify_date, CASE WHEN type = 'R' THEN 1 ELSE NULL END AS owning_principal_id, sid, is_fixed_role, 'NONE'::text AS authentication_type_desc
FROM tsql.principals;
CREATE VIEW sys.database_role_members AS SELECT role_principal_id, member_principal_id FROM tsql.role_members;
CREATE VIEW sys.sysusers AS SELECT principal_id::smallint AS uid, name, sid, CASE WHEN type = 'R' THEN 1 ELSE 0 END AS issqlrole, CASE WHEN type = 'S' THEN 1 ELSE 0 END AS issqluser, create_date AS createdate FROM tsql.principals;
CREATE VIEW sys.database_permissions AS SELECT 0::smallint AS class, 'DATABASE'::text AS class_desc, 0 AS major_id, 0 AS minor_id, 0 AS grantee_principal_id, 1 AS grantor_principal_id, 'CO'::text AS type, 'CONNECT'::text AS permission_name, 'G'::text AS state, 'GRANT'::text AS state_desc WHERE false;

CREATE VIEW sys.extended_properties AS
SELECT class::smallint AS class, CASE class WHEN 0 THEN 'DATABASE' WHEN 1 THEN 'OBJECT_OR_COLUMN' WHEN 3 THEN 'SCHEMA' ELSE 'OTHER' END::text AS class_desc, major_id, minor_id, name, value
FROM tsql.extended_properties;

CREATE FUNCTION sys.fn_listextendedproperty(p_name text, l0type text, l0name text, l1type text, l1name text, l2type text, l2name text)
RETURNS TABLE (objtype text, objname text, name text, value text) LANGUAGE plpgsql STABLE AS $f$
DECLARE v_class int := 0; v_major int := 0; v_minor int := 0; v_objtype text := NULL; v_objname text := NULL;
BEGIN
  IF l0type IS NOT NULL THEN
    IF upper(l0type) <> 'SCHEMA' THEN RETURN; END IF;
    IF l1type IS NULL THEN
      v_class := 3; v_objtype := 'SCHEMA'; v_objname := l0name;
      SELECT oid::int INTO v_major FROM pg_namespace WHERE lower(nspname) = lower(l0name);
    ELSE
      v_class := 1; v_objtype := upper(l1type); v_objname := l1name;
      SELECT c.oid::int INTO v_major FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace WHERE lower(n.nspname) = lower(l0name) AND lower(c.relname) = lower(l1name);
      IF l2type IS NOT NULL THEN
        v_objtype := upper(l2type); v_objname := l2name;
        SELECT a.attnum INTO v_minor FROM pg_attribute a WHERE a.attrelid = v_major AND lower(a.attname) = lower(l2name);
      END IF;
    END IF;
    IF v_major IS NULL THEN RETURN; END IF;
  END IF;
  RETURN QUERY SELECT v_objtype, v_objname, e.name, e.value FROM tsql.extended_properties e
    WHERE e.class = v_class AND e.major_id = v_major AND e.minor_id = coalesce(v_minor, 0) AND (p_name IS NULL OR lower(e.name) = lower(p_name));
END $f$;

CREATE VIEW sys.database_files AS
SELECT 1 AS file_id, 0::smallint AS type, 'ROWS'::text AS type_desc, current_database()::text AS name, (current_setting('data_directory') || '/base/' || (SELECT oid FROM pg_database WHERE datname = current_database()))::text AS physical_name,
       (pg_database_size(current_database()) / 8192)::int AS size, -1 AS max_size, 8192 AS growth, 0::smallint AS state, 'ONLINE'::text AS state_desc;

CREATE FUNCTION sys.dm_db_index_physical_stats(p_database_id integer, p_object_id integer, p_index_id integer, p_partition_number integer, p_mode text)
RETURNS TABLE (database_id integer, object_id integer, index_id integer, partition_number integer, index_type_desc text, alloc_unit_type_desc text, index_depth smallint, index_level smallint,
               avg_fragmentation_in_percent double precision, fragment_count bigint, avg_fragment_size_in_pages double precision, page_count bigint)
LANGUAGE plpgsql VOLATILE AS $f$
DECLARE r record; s record;
BEGIN
  IF to_regprocedure('public.pgstatindex(regclass)') IS NULL THEN RETURN; END IF;
  FOR r IN SELECT x.object_id, x.index_id, x.type_desc, x.pg_index_oid FROM sys.indexes x JOIN pg_class ic ON ic.oid = x.pg_index_oid JOIN pg_am am ON am.oid = ic.relam
           WHERE am.amname = 'btree' AND (p_object_id IS NULL OR x.object_id = p_object_id) AND (p_index_id IS NULL OR x.index_id = p_index_id) LOOP
    EXECUTE 'SELECT tree_level, leaf_pages, leaf_fragmentation FROM public.pgstatindex($1)' INTO s USING r.pg_index_oid::regclass;
    database_id := (SELECT oid::int FROM pg_database WHERE datname = current_database());
    object_id := r.object_id; index_id := r.index_id; partition_number := 1; index_type_desc := r.type_desc || ' INDEX'; alloc_unit_type_desc := 'IN_ROW_DATA';
    index_depth := s.tree_level + 1; index_level := 0;
    avg_fragmentation_in_percent := CASE WHEN s.leaf_fragmentation = 'NaN'::float8 THEN 0 ELSE s.leaf_fragmentation END;
    fragment_count := NULL; avg_fragment_size_in_pages := NULL; page_count := s.leaf_pages;
    RETURN NEXT;
  END LOOP;
END $f$;

CREATE FUNCTION tsql.object_id(p_name text, p_type text DEFAULT NULL) RETURNS integer LANGUAGE plpgsql STABLE AS $f$
DECLARE parts text[]; v_schema text; v_name text; result integer;
BEGIN
  IF p_name IS NULL THEN RETURN NULL; END IF;
  parts := tsql.parse_name(p_name);
  v_name := parts[array_length(parts, 1)];
  v_schema := CASE WHEN array_length(parts, 1) >= 2 THEN parts[array_length(parts, 1) - 1] ELSE 'dbo' END;
  IF left(v_name, 1) = '#' THEN
    SELECT c.oid::int INTO result FROM pg_class c WHERE c.relname = v_name AND c.relnamespace = pg_my_temp_schema();
    RETURN result;
  END IF;
  SELECT o.object_id INTO result FROM sys.objects o JOIN pg_namespace n ON n.oid::int = o.schema_id
  WHERE lower(o.name) = lower(v_name) AND lower(n.nspname) = lower(v_schema) AND (p_type IS NULL OR rtrim(o.type) = rtrim(upper(p_type)))
  ORDER BY o.name = v_name DESC LIMIT 1;
  IF result IS NULL AND array_length(parts, 1) = 1 AND lower(v_schema) = 'dbo' THEN
    SELECT o.object_id INTO result FROM sys.objects o JOIN pg_namespace n ON n.oid::int = o.schema_id
    WHERE lower(o.name) = lower(v_name) AND n.nspname = 'sys' LIMIT 1;
  END IF;
  RETURN result;
END $f$;
CREATE FUNCTION tsql.object_name(p_id integer) RETURNS text LANGUAGE sql STABLE AS 'SELECT name FROM sys.objects WHERE object_id = p_id LIMIT 1';
CREATE FUNCTION tsql.object_schema_name(p_id integer) RETURNS text LANGUAGE sql STABLE AS 'SELECT s.name FROM sys.objects o JOIN sys.schemas s ON s.schema_id = o.schema_id WHERE o.object_id = p_id LIMIT 1';
CREATE FUNCTION tsql.schema_id(p_name text) RETURNS integer LANGUAGE sql STABLE AS 'SELECT schema_id FROM sys.schemas WHERE lower(name) = lower(coalesce(p_name, ''dbo'')) LIMIT 1';
CREATE FUNCTION tsql.schema_name(p_id integer) RETURNS text LANGUAGE sql STABLE AS 'SELECT name FROM sys.schemas WHERE schema_id = p_id LIMIT 1';
CREATE FUNCTION tsql.type_id(p_name text) RETURNS integer LANGUAGE sql STABLE AS $f$
SELECT t.user_type_id FROM sys.types t LEFT JOIN sys.schemas s ON s.schema_id = t.schema_id, tsql.parse_name(p_name) AS parts
WHERE lower(t.name) = lower(parts[array_length(parts, 1)]) AND (array_length(parts, 1) = 1 OR lower(s.name) = lower(parts[1])) LIMIT 1 $f$;
CREATE FUNCTION tsql.col_length(p_table text, p_column text) RETURNS smallint LANGUAGE sql STABLE AS
  'SELECT max_length FROM sys.columns WHERE object_id = tsql.object_id(p_table) AND lower(name) = lower(p_column)';
CREATE FUNCTION tsql.columnproperty(p_id integer, p_column text, p_property text) RETURNS integer LANGUAGE sql STABLE AS $f$
SELECT CASE lower(p_property) WHEN 'isidentity' THEN is_identity::int WHEN 'allowsnull' THEN is_nullable::int WHEN 'iscomputed' THEN is_computed::int ELSE NULL END
FROM sys.columns WHERE object_id = p_id AND lower(name) = lower(p_column) $f$;
CREATE FUNCTION tsql.indexproperty(p_id integer, p_index text, p_property text) RETURNS integer LANGUAGE sql STABLE AS $f$
SELECT CASE lower(p_property) WHEN 'isunique' THEN is_unique::int WHEN 'isclustered' THEN (type = 1)::int ELSE NULL END
FROM sys.indexes WHERE object_id = p_id AND lower(name) = lower(p_index) $f$;

CREATE VIEW ""INFORMATION_SCHEMA"".""SCHEMATA"" AS SELECT current_database()::text AS ""CATALOG_NAME"", name AS ""SCHEMA_NAME"", 'dbo'::text AS ""SCHEMA_OWNER"" FROM sys.schemas;
CREATE VIEW ""INFORMATION_SCHEMA"".""TABLES"" AS
SELECT current_database()::text AS ""TABLE_CATALOG"", s.name AS ""TABLE_SCHEMA"", o.name AS ""TABLE_NAME"", CASE o.type WHEN 'V' THEN 'VIEW' ELSE 'BASE TABLE' END::text AS ""TABLE_TYPE""
FROM sys.objects o JOIN sys.schemas s ON s.schema_id = o.schema_id WHERE o.type IN ('U', 'V');
CREATE VIEW ""INFORMATION_SCHEMA"".""COLUMNS"" AS
SELECT current_database()::text AS ""TABLE_CATALOG"", table_schema::text AS ""TABLE_SCHEMA"", table_name::text AS ""TABLE_NAME"", column_name::text AS ""COLUMN_NAME"", ordinal_position::int AS ""ORDINAL_POSITION"",
       column_default::text AS ""COLUMN_DEFAULT"", is_nullable::text AS ""IS_NULLABLE"", data_type::text AS ""DATA_TYPE"", character_maximum_length::int AS ""CHARACTER_MAXIMUM_LENGTH""
FROM information_schema.columns WHERE table_schema NOT LIKE 'pg\_%' AND table_schema NOT IN ('information_schema', 'tsql', 'sys', 'public', 'INFORMATION_SCHEMA');
CREATE VIEW ""INFORMATION_SCHEMA"".""ROUTINES"" AS
SELECT current_database()::text AS ""ROUTINE_CATALOG"", schema_name AS ""ROUTINE_SCHEMA"", name AS ""ROUTINE_NAME"", CASE type WHEN 'P' THEN 'PROCEDURE' ELSE 'FUNCTION' END::text AS ""ROUTINE_TYPE"", definition AS ""ROUTINE_DEFINITION""
FROM tsql.procedures;
";

        /// <summary>Run once in master: the server's logins and the options of its databases.</summary>
        public const string MasterScript = @"
CREATE TABLE IF NOT EXISTS tsql.logins (principal_id serial PRIMARY KEY, name text NOT NULL, sid bytea NOT NULL, type text NOT NULL, password_hash text, is_sysadmin boolean NOT NULL DEFAULT false,
  is_disabled boolean NOT NULL DEFAULT false, default_database text NOT NULL DEFAULT 'master', create_date timestamp(3) NOT NULL DEFAULT LOCALTIMESTAMP, modify_date timestamp(3) NOT NULL DEFAULT LOCALTIMESTAMP);
CREATE UNIQUE INDEX IF NOT EXISTS logins_name ON tsql.logins (lower(name));
CREATE TABLE IF NOT EXISTS tsql.databases (name text PRIMARY KEY, compatibility_level smallint NOT NULL DEFAULT 130, recovery_model text NOT NULL DEFAULT 'SIMPLE',
  snapshot_isolation boolean NOT NULL DEFAULT false, read_committed_snapshot boolean NOT NULL DEFAULT false, user_access text NOT NULL DEFAULT 'MULTI_USER', owner_sid bytea, create_date timestamp(3) NOT NULL DEFAULT LOCALTIMESTAMP);
";
    }
}

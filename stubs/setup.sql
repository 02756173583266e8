-- Stand-in for SQL Server running on PostgreSQL: the catalog views, functions and procedures of SQL Server that the code calls.
-- Run once per database, as a superuser; safe to run again.

CREATE EXTENSION IF NOT EXISTS citext;
CREATE SCHEMA IF NOT EXISTS sys;

-- SQL Server's word for a PostgreSQL type.
CREATE OR REPLACE FUNCTION public.sqlserver_type_name(p_type oid) RETURNS text LANGUAGE sql STABLE AS $$
    SELECT CASE t.typname
        WHEN 'int4' THEN 'int' WHEN 'int8' THEN 'bigint' WHEN 'int2' THEN 'smallint'
        WHEN 'varchar' THEN 'nvarchar' WHEN 'text' THEN 'nvarchar' WHEN 'bpchar' THEN 'char'
        WHEN 'timestamp' THEN 'datetime' WHEN 'numeric' THEN 'decimal' WHEN 'float8' THEN 'float'
        WHEN 'float4' THEN 'real' WHEN 'bytea' THEN 'image' WHEN 'bool' THEN 'bit'
        ELSE t.typname END
    FROM pg_type t WHERE t.oid = p_type
$$;

-- A default or check expression as SQL Server writes it: no casts, IN lists as OR chains,
-- defaults in parentheses (numbers in two).
CREATE OR REPLACE FUNCTION public.sqlserver_expression(p_text text, p_default boolean) RETURNS text LANGUAGE plpgsql IMMUTABLE AS $$
DECLARE
    sText text := regexp_replace(p_text, '::[a-z_]+( varying| precision| with(out)? time zone)?(\([0-9, ]+\))?(\[\])?', '', 'g');
    aMatch text[];
BEGIN
    LOOP
        aMatch := regexp_match(sText, '\(?(\w+)\)? = ANY \(\(?ARRAY\[([^\]]*)\]\)?\)');
        EXIT WHEN aMatch IS NULL;
        sText := replace(sText, substring(sText FROM '\(?\w+\)? = ANY \(\(?ARRAY\[[^\]]*\]\)?\)'),
            '(' || aMatch[1] || ' = ' || replace(aMatch[2], ', ', ' OR ' || aMatch[1] || ' = ') || ')');
    END LOOP;
    IF p_default THEN
        IF sText ~ '^-?[0-9.]+$' THEN
            RETURN '((' || sText || '))';
        END IF;
        RETURN '(' || sText || ')';
    END IF;
    RETURN sText;
END $$;

CREATE OR REPLACE VIEW sys.schemas AS
    SELECT n.oid::int AS schema_id, upper(n.nspname)::citext AS name
    FROM pg_namespace n WHERE n.nspname NOT LIKE 'pg\_%';

CREATE OR REPLACE VIEW sys.tables AS
    SELECT c.oid::int AS object_id, c.relnamespace::int AS schema_id, upper(c.relname)::citext AS name, 'U'::text AS type
    FROM pg_class c WHERE c.relkind IN ('r', 'p');

CREATE OR REPLACE VIEW sys.columns AS
    SELECT a.attrelid::int AS object_id, a.attnum::int AS column_id, upper(a.attname)::citext AS name,
        CASE WHEN a.attnotnull THEN 0 ELSE 1 END AS is_nullable, a.atttypid::int AS system_type_id,
        CASE WHEN a.attidentity <> '' THEN 1 ELSE 0 END AS is_identity
    FROM pg_attribute a JOIN pg_class c ON c.oid = a.attrelid
    WHERE c.relkind IN ('r', 'p', 'v') AND a.attnum > 0 AND NOT a.attisdropped;

CREATE OR REPLACE VIEW sys.types AS
    SELECT t.oid::int AS system_type_id, public.sqlserver_type_name(t.oid)::citext AS name
    FROM pg_type t WHERE t.typtype IN ('b', 'd') AND t.typelem = 0;

CREATE OR REPLACE VIEW sys.default_constraints AS
    SELECT d.adrelid::int AS parent_object_id, d.adnum::int AS parent_column_id,
        ('DF_' || upper(c.relname) || '_' || upper(a.attname))::citext AS name,
        public.sqlserver_expression(pg_get_expr(d.adbin, d.adrelid), true) AS definition
    FROM pg_attrdef d
    JOIN pg_class c ON c.oid = d.adrelid
    JOIN pg_attribute a ON a.attrelid = d.adrelid AND a.attnum = d.adnum
    WHERE a.attgenerated = '';

CREATE OR REPLACE VIEW sys.check_constraints AS
    SELECT o.conrelid::int AS parent_object_id, upper(o.conname)::citext AS name,
        public.sqlserver_expression(pg_get_expr(o.conbin, o.conrelid), false) AS definition
    FROM pg_constraint o WHERE o.contype = 'c' AND o.conrelid <> 0;

CREATE OR REPLACE VIEW sys.key_constraints AS
    SELECT o.conrelid::int AS parent_object_id, upper(o.conname)::citext AS name,
        CASE o.contype WHEN 'p' THEN 'PK' ELSE 'UQ' END AS type, o.conindid::int AS unique_index_id
    FROM pg_constraint o WHERE o.contype IN ('p', 'u');

CREATE OR REPLACE VIEW sys.index_columns AS
    SELECT i.indrelid::int AS object_id, i.indexrelid::int AS index_id, k.n::int AS key_ordinal, i.indkey[k.n - 1]::int AS column_id
    FROM pg_index i CROSS JOIN LATERAL generate_series(1, i.indnkeyatts) AS k(n);

-- Functions

-- Like SQL Server, one value for the whole statement.
CREATE OR REPLACE FUNCTION public.getdate() RETURNS timestamp LANGUAGE sql STABLE AS $$
    SELECT statement_timestamp()::timestamp(3)
$$;

CREATE OR REPLACE FUNCTION public.len(p_text text) RETURNS int LANGUAGE sql IMMUTABLE STRICT AS $$
    SELECT length(rtrim(p_text, ' '))
$$;

CREATE OR REPLACE FUNCTION public.object_id(p_name text) RETURNS int LANGUAGE sql STABLE AS $$
    SELECT to_regclass(p_name)::oid::int
$$;

CREATE OR REPLACE FUNCTION public.columnproperty(p_object int, p_column text, p_property text) RETURNS int LANGUAGE sql STABLE AS $$
    SELECT CASE WHEN a.attidentity <> '' THEN 1 ELSE 0 END
    FROM pg_attribute a
    WHERE a.attrelid = p_object::oid AND upper(a.attname) = upper(p_column) AND NOT a.attisdropped
        AND lower(p_property) = 'isidentity'
$$;

-- SQL Server's datetime from a number of days after 1900-01-01; used by the cast and operators below.
CREATE OR REPLACE FUNCTION public.sqlserver_int_to_datetime(p_days int) RETURNS timestamp LANGUAGE sql IMMUTABLE STRICT AS $$
    SELECT timestamp '1900-01-01' + p_days * interval '1 day'
$$;
CREATE OR REPLACE FUNCTION public.sqlserver_datetime_eq_int(p_date timestamp, p_days int) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$
    SELECT p_date = public.sqlserver_int_to_datetime(p_days)
$$;
CREATE OR REPLACE FUNCTION public.sqlserver_datetime_ne_int(p_date timestamp, p_days int) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$
    SELECT p_date <> public.sqlserver_int_to_datetime(p_days)
$$;
-- An integer key compared with LIKE, as SQL Server converts it to text.
CREATE OR REPLACE FUNCTION public.sqlserver_number_ilike(p_number numeric, p_pattern text) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$
    SELECT p_number::text ILIKE p_pattern
$$;
CREATE OR REPLACE FUNCTION public.sqlserver_number_not_ilike(p_number numeric, p_pattern text) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$
    SELECT p_number::text NOT ILIKE p_pattern
$$;

DROP CAST IF EXISTS (int AS timestamp);
CREATE CAST (int AS timestamp) WITH FUNCTION public.sqlserver_int_to_datetime(int) AS ASSIGNMENT;
DROP OPERATOR IF EXISTS public.= (timestamp, int);
CREATE OPERATOR public.= (LEFTARG = timestamp, RIGHTARG = int, FUNCTION = public.sqlserver_datetime_eq_int);
DROP OPERATOR IF EXISTS public.<> (timestamp, int);
CREATE OPERATOR public.<> (LEFTARG = timestamp, RIGHTARG = int, FUNCTION = public.sqlserver_datetime_ne_int);
DROP OPERATOR IF EXISTS public.~~* (numeric, text);
CREATE OPERATOR public.~~* (LEFTARG = numeric, RIGHTARG = text, FUNCTION = public.sqlserver_number_ilike);
DROP OPERATOR IF EXISTS public.!~~* (numeric, text);
CREATE OPERATOR public.!~~* (LEFTARG = numeric, RIGHTARG = text, FUNCTION = public.sqlserver_number_not_ilike);

-- SET IDENTITY_INSERT: explicit keys may pass the identity, so it is moved past the largest key.
CREATE OR REPLACE PROCEDURE public.sqlserver_identity_sync(p_table text) LANGUAGE plpgsql AS $$
DECLARE
    sColumn text;
    sSequence text;
    iMax bigint;
BEGIN
    SELECT a.attname INTO sColumn FROM pg_attribute a
    WHERE a.attrelid = to_regclass(p_table) AND a.attidentity <> '' AND NOT a.attisdropped;
    IF sColumn IS NULL THEN
        RETURN;
    END IF;
    sSequence := pg_get_serial_sequence(to_regclass(p_table)::text, sColumn);
    EXECUTE format('SELECT max(%I) FROM %s', sColumn, to_regclass(p_table)) INTO iMax;
    IF iMax IS NOT NULL AND iMax >= (SELECT coalesce(s.last_value, s.start_value - 1) FROM pg_sequences s
                                     WHERE format('%I.%I', s.schemaname, s.sequencename) = sSequence) THEN
        PERFORM setval(sSequence, iMax);
    END IF;
END $$;

-- Procedures, called as SELECT * FROM name(...). Names come back upper-case.

CREATE OR REPLACE FUNCTION public.sp_tables(table_name text DEFAULT NULL, table_owner text DEFAULT NULL,
    table_qualifier text DEFAULT NULL, table_type text DEFAULT NULL)
RETURNS TABLE ("TABLE_QUALIFIER" text, "TABLE_OWNER" text, "TABLE_NAME" text, "TABLE_TYPE" text, "REMARKS" text)
LANGUAGE sql STABLE AS $$
    SELECT upper(current_database()), upper(n.nspname), upper(c.relname),
        CASE c.relkind WHEN 'v' THEN 'VIEW' ELSE 'TABLE' END, NULL::text
    FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
    WHERE c.relkind IN ('r', 'p', 'v') AND n.nspname NOT IN ('pg_catalog', 'information_schema', 'sys')
        AND upper(c.relname) LIKE upper(coalesce(sp_tables.table_name, '%'))
        AND upper(n.nspname) LIKE upper(coalesce(sp_tables.table_owner, '%'))
    ORDER BY 4, 2, 3
$$;

CREATE OR REPLACE FUNCTION public.sp_columns(table_name text, table_owner text DEFAULT NULL,
    table_qualifier text DEFAULT NULL, column_name text DEFAULT NULL)
RETURNS TABLE ("TABLE_QUALIFIER" text, "TABLE_OWNER" text, "TABLE_NAME" text, "COLUMN_NAME" text, "TYPE_NAME" text,
    "PRECISION" int, "LENGTH" int, "SCALE" int, "NULLABLE" int, "COLUMN_DEF" text, "ORDINAL_POSITION" int)
LANGUAGE sql STABLE AS $$
    SELECT upper(current_database()), upper(n.nspname), upper(c.relname), upper(a.attname),
        public.sqlserver_type_name(a.atttypid) || CASE WHEN a.attidentity <> '' THEN ' identity' ELSE '' END,
        CASE t.typname WHEN 'int4' THEN 10 WHEN 'int8' THEN 19 WHEN 'int2' THEN 5 WHEN 'timestamp' THEN 23
            WHEN 'float8' THEN 53 WHEN 'float4' THEN 24 WHEN 'money' THEN 19 WHEN 'bytea' THEN 2147483647
            WHEN 'numeric' THEN ((a.atttypmod - 4) >> 16) & 65535
            WHEN 'varchar' THEN greatest(a.atttypmod - 4, 0) WHEN 'bpchar' THEN greatest(a.atttypmod - 4, 0) WHEN 'text' THEN 0
            ELSE a.attlen END,
        CASE t.typname WHEN 'int4' THEN 4 WHEN 'int8' THEN 8 WHEN 'int2' THEN 2 WHEN 'timestamp' THEN 16
            WHEN 'float8' THEN 8 WHEN 'float4' THEN 4 WHEN 'money' THEN 21 WHEN 'bytea' THEN 2147483647
            WHEN 'numeric' THEN (((a.atttypmod - 4) >> 16) & 65535) + 2
            WHEN 'varchar' THEN 2 * greatest(a.atttypmod - 4, 0) WHEN 'bpchar' THEN greatest(a.atttypmod - 4, 0) WHEN 'text' THEN 0
            ELSE a.attlen END,
        CASE t.typname WHEN 'int4' THEN 0 WHEN 'int8' THEN 0 WHEN 'int2' THEN 0 WHEN 'timestamp' THEN 3
            WHEN 'money' THEN 4 WHEN 'numeric' THEN (a.atttypmod - 4) & 65535 END,
        CASE WHEN a.attnotnull THEN 0 ELSE 1 END,
        public.sqlserver_expression(pg_get_expr(d.adbin, d.adrelid), true),
        a.attnum::int
    FROM pg_attribute a
    JOIN pg_class c ON c.oid = a.attrelid
    JOIN pg_namespace n ON n.oid = c.relnamespace
    JOIN pg_type t ON t.oid = a.atttypid
    LEFT JOIN pg_attrdef d ON d.adrelid = a.attrelid AND d.adnum = a.attnum
    WHERE c.relkind IN ('r', 'p', 'v') AND a.attnum > 0 AND NOT a.attisdropped
        AND upper(c.relname) LIKE upper(sp_columns.table_name)
        AND upper(n.nspname) LIKE upper(coalesce(sp_columns.table_owner, '%'))
        AND upper(a.attname) LIKE upper(coalesce(sp_columns.column_name, '%'))
    ORDER BY 2, 3, 11
$$;

CREATE OR REPLACE FUNCTION public.sp_pkeys(table_name text, table_owner text DEFAULT NULL, table_qualifier text DEFAULT NULL)
RETURNS TABLE ("TABLE_QUALIFIER" text, "TABLE_OWNER" text, "TABLE_NAME" text, "COLUMN_NAME" text, "KEY_SEQ" int, "PK_NAME" text)
LANGUAGE sql STABLE AS $$
    SELECT upper(current_database()), upper(n.nspname), upper(c.relname), upper(a.attname), k.n::int, upper(o.conname)
    FROM pg_constraint o
    JOIN pg_class c ON c.oid = o.conrelid
    JOIN pg_namespace n ON n.oid = c.relnamespace
    CROSS JOIN LATERAL generate_subscripts(o.conkey, 1) AS k(n)
    JOIN pg_attribute a ON a.attrelid = o.conrelid AND a.attnum = o.conkey[k.n]
    WHERE o.contype = 'p'
        AND upper(c.relname) = upper(sp_pkeys.table_name)
        AND upper(n.nspname) LIKE upper(coalesce(sp_pkeys.table_owner, '%'))
    ORDER BY 2, 3, 5
$$;

CREATE OR REPLACE FUNCTION public.sp_helpindex(objname text)
RETURNS TABLE ("index_name" text, "index_description" text, "index_keys" text)
LANGUAGE sql STABLE AS $$
    SELECT upper(ic.relname),
        CASE WHEN i.indisclustered THEN 'clustered' ELSE 'nonclustered' END
            || CASE WHEN i.indisunique THEN ', unique' ELSE '' END
            || CASE WHEN i.indisprimary THEN ', primary key'
                    WHEN EXISTS (SELECT 1 FROM pg_constraint o WHERE o.conindid = i.indexrelid AND o.contype = 'u') THEN ', unique key'
                    ELSE '' END
            || ' located on PRIMARY',
        (SELECT string_agg(upper(a.attname) || CASE WHEN i.indoption[k.n - 1] & 1 = 1 THEN '(-)' ELSE '' END, ', ' ORDER BY k.n)
         FROM generate_series(1, i.indnkeyatts) AS k(n)
         JOIN pg_attribute a ON a.attrelid = i.indrelid AND a.attnum = i.indkey[k.n - 1])
    FROM pg_index i JOIN pg_class ic ON ic.oid = i.indexrelid
    WHERE i.indrelid = to_regclass(sp_helpindex.objname)
    ORDER BY 1
$$;

-- Like sp_fkeys: the foreign keys that reference a table (pktable_*) or that a table holds
-- (fktable_*); one row per column, the rows of a key together. DELETE_RULE 0 = cascade.
CREATE OR REPLACE FUNCTION public.usp_welririx_fkeys(pktable_name text DEFAULT NULL, pktable_owner text DEFAULT NULL,
    pktable_qualifier text DEFAULT NULL, fktable_name text DEFAULT NULL, fktable_owner text DEFAULT NULL,
    fktable_qualifier text DEFAULT NULL)
RETURNS TABLE ("PKTABLE_QUALIFIER" text, "PKTABLE_OWNER" text, "PKTABLE_NAME" text, "PKCOLUMN_NAME" text,
    "FKTABLE_QUALIFIER" text, "FKTABLE_OWNER" text, "FKTABLE_NAME" text, "FKCOLUMN_NAME" text,
    "KEY_SEQ" int, "UPDATE_RULE" int, "DELETE_RULE" int, "FK_NAME" text, "PK_NAME" text)
LANGUAGE sql STABLE AS $$
    SELECT upper(current_database()), upper(pn.nspname), upper(pc.relname), upper(pa.attname),
        upper(current_database()), upper(fn.nspname), upper(fc.relname), upper(fa.attname),
        k.n::int,
        CASE o.confupdtype WHEN 'c' THEN 0 WHEN 'n' THEN 2 WHEN 'd' THEN 3 ELSE 1 END,
        CASE o.confdeltype WHEN 'c' THEN 0 WHEN 'n' THEN 2 WHEN 'd' THEN 3 ELSE 1 END,
        upper(o.conname), upper(ic.relname)
    FROM pg_constraint o
    JOIN pg_class fc ON fc.oid = o.conrelid JOIN pg_namespace fn ON fn.oid = fc.relnamespace
    JOIN pg_class pc ON pc.oid = o.confrelid JOIN pg_namespace pn ON pn.oid = pc.relnamespace
    LEFT JOIN pg_class ic ON ic.oid = o.conindid
    CROSS JOIN LATERAL generate_subscripts(o.conkey, 1) AS k(n)
    JOIN pg_attribute fa ON fa.attrelid = o.conrelid AND fa.attnum = o.conkey[k.n]
    JOIN pg_attribute pa ON pa.attrelid = o.confrelid AND pa.attnum = o.confkey[k.n]
    WHERE o.contype = 'f'
        AND (usp_welririx_fkeys.pktable_name IS NULL OR upper(pc.relname) = upper(usp_welririx_fkeys.pktable_name))
        AND (usp_welririx_fkeys.pktable_owner IS NULL OR upper(pn.nspname) = upper(usp_welririx_fkeys.pktable_owner))
        AND (usp_welririx_fkeys.fktable_name IS NULL OR upper(fc.relname) = upper(usp_welririx_fkeys.fktable_name))
        AND (usp_welririx_fkeys.fktable_owner IS NULL OR upper(fn.nspname) = upper(usp_welririx_fkeys.fktable_owner))
    ORDER BY 6, 7, 12, 9
$$;

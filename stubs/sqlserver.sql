-- SQL Server stand-in: the catalog views of SQL Server that LanguageTool reads, over PostgreSQL's
-- catalog. Utils.CheckDatabaseForLanguageSupport finds the LANGUAGE table in sysobjects and its
-- columns in syscolumns.
CREATE OR REPLACE VIEW public.sysobjects AS
  SELECT c.oid::int AS id, c.relname::text AS name
  FROM pg_catalog.pg_class AS c
  INNER JOIN pg_catalog.pg_namespace AS n ON n.oid = c.relnamespace
  WHERE c.relkind IN ('r', 'v') AND n.nspname NOT IN ('pg_catalog', 'information_schema');

CREATE OR REPLACE VIEW public.syscolumns AS
  SELECT a.attrelid::int AS id, a.attname::text AS name
  FROM pg_catalog.pg_attribute AS a
  WHERE a.attnum > 0 AND NOT a.attisdropped;

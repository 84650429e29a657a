-- Stand-in for SQL Server: sets the postgres role's password and gives PostgreSQL SQL Server's
-- ISNULL(a, b), the one SQL Server function the library's own SQL uses (NQueryMaker's count).
-- Loaded by postgres.sh.
ALTER ROLE postgres PASSWORD 'postgres';
CREATE OR REPLACE FUNCTION isnull(a anycompatible, b anycompatible) RETURNS anycompatible
    LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE(a, b)';

#!/usr/bin/env bash
# Stand-in for SQL Server: starts the local PostgreSQL cluster, gives the postgres role the
# password "postgres" and loads isnull.sql, so that the library's SQL Server SQL runs on it.
# Safe to run again while the server is up.
set -e
cd "$(dirname "$0")"
if ! command -v pg_lsclusters >/dev/null; then
  apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
read -r version cluster _ < <(pg_lsclusters --no-header | head -n 1)
pg_ctlcluster "$version" "$cluster" status >/dev/null || pg_ctlcluster "$version" "$cluster" start
su postgres -c "psql -q -v ON_ERROR_STOP=1" < isnull.sql

#!/usr/bin/env bash
# SQL Server stand-in: starts the machine's PostgreSQL (installing Debian's package where it is
# missing), creates LanguageTool's login and database, and loads sqlserver.sql (SQL Server's
# catalog views) and host.sql (the host tables). A second database, <db>_nolanguage, holds the
# catalog views alone: a database without the LANGUAGE table. Running it twice leaves the same state.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
login="${LANGTOOL_LOGIN:-langtool}"
password="${LANGTOOL_PWD:-langtool}"
db="${LANGTOOL_DB:-langtool}"

if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
  apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q postgresql
fi
version="$(ls /usr/lib/postgresql | sort -V | tail -n 1)"
pg_lsclusters -h | grep -q "^$version main " || pg_createcluster "$version" main
# pg_ctlcluster status trusts a pid file that a machine restored from an image may hold: ask the server itself.
# A server the machine is still starting refuses a second start: wait for it and ask again.
for try in 1 2 3 4 5; do pg_isready -q && break; pg_ctlcluster "$version" main start || sleep 2; done

as_postgres() { runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 "$@"; }
as_postgres -c "DO \$\$ BEGIN
  IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = '$login') THEN CREATE ROLE \"$login\" LOGIN; END IF;
END \$\$; ALTER ROLE \"$login\" PASSWORD '$password';"
for name in "$db" "${db}_nolanguage"; do
  if [ -z "$(as_postgres -tAc "SELECT 1 FROM pg_database WHERE datname = '$name'")" ]; then
    runuser -u postgres -- createdb -O "$login" -E UTF8 -T template0 "$name"
  fi
done

export PGPASSWORD="$password" PGOPTIONS="-c client_min_messages=warning"
load() { psql -q -v ON_ERROR_STOP=1 -h localhost -U "$login" -d "$1" -f "$2"; }
load "$db" "$here/sqlserver.sql"
load "$db" "$here/host.sql"
load "${db}_nolanguage" "$here/sqlserver.sql"
echo "SQL Server stand-in ready: server=localhost;uid=$login;pwd=$password;database=$db"

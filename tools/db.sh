#!/usr/bin/env bash
# Starts a throwaway PostgreSQL 15 cluster on 127.0.0.1 (port $PGPORT, default 5432), creates the role
# and database "mzdy" (password "mzdy") and loads db/schema.sql into it. Installs nothing; idempotent:
# a running server is kept, an existing database is left as it is.
# Data directory: $BACKEND_PGDATA (default /tmp/backend-pgdata). Stop it with: pg_ctl -D <dir> stop
set -euo pipefail
cd "$(dirname "$0")/.."

port="${PGPORT:-5432}"
data="${BACKEND_PGDATA:-/tmp/backend-pgdata}"
bin=/usr/lib/postgresql/15/bin
[ -x "$bin/initdb" ] || bin="$(dirname "$(command -v initdb)")"

# PostgreSQL refuses to run as root: run the server as the user postgres then.
as_owner() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }

if ! "$bin/pg_isready" -q -h 127.0.0.1 -p "$port"; then
  if [ ! -s "$data/PG_VERSION" ]; then
    mkdir -p "$data"
    [ "$(id -u)" = 0 ] && chown postgres: "$data"
    as_owner "$bin/initdb" -D "$data" -U postgres --auth-local=trust --auth-host=scram-sha-256 \
      -E UTF8 --locale=C.UTF-8 >/dev/null
  fi
  as_owner "$bin/pg_ctl" -D "$data" -l "$data/server.log" -w \
    -o "-c listen_addresses=127.0.0.1 -p $port -k $data" start >/dev/null
fi

# The superuser reaches the server over its socket (trust); everything else logs in as mzdy.
su_psql() { as_owner "$bin/psql" -X -q -v ON_ERROR_STOP=1 -h "$data" -p "$port" -U postgres "$@"; }
su_psql -d postgres -c "DO \$\$ BEGIN IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'mzdy') THEN
  CREATE ROLE mzdy LOGIN CREATEDB PASSWORD 'mzdy'; END IF; END \$\$;"
if [ -z "$(su_psql -d postgres -tAc "SELECT 1 FROM pg_database WHERE datname = 'mzdy'")" ]; then
  su_psql -d postgres -c "CREATE DATABASE mzdy OWNER mzdy"
  PGPASSWORD=mzdy "$bin/psql" -X -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p "$port" -U mzdy -d mzdy -f db/schema.sql
fi
echo "PostgreSQL on 127.0.0.1:$port, database mzdy (user mzdy, password mzdy)"

#!/usr/bin/env bash
# Stands in for the host's database server: a private PostgreSQL on 127.0.0.1 for the queue table.
# Usage: stubs/postgres.sh start|stop [port]   (port defaults to 55432)
# start: installs Debian's postgresql where missing, creates the cluster, starts it, creates database
# lorlatix, applies the schema script, and prints the connection string. Safe to run again.
set -euo pipefail
cmd="${1:-}"; port="${2:-55432}"
root="$(cd "$(dirname "$0")/.." && pwd)"
schema="$root/Dalnonix.Lorlatix.Connector/sql/IndexingQueue.sql"
cd / # the postgres user may not be able to enter the caller's folder
[ "$cmd" = start ] || [ "$cmd" = stop ] || { echo "usage: $0 start|stop [port]" >&2; exit 2; }

bindir() { ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -n 1; }
if [ -z "$(bindir)" ] || [ ! -x "$(bindir)/pg_ctl" ]; then
  [ "$cmd" = stop ] && { echo "PostgreSQL is not installed"; exit 0; }
  [ "$(id -u)" = 0 ] || { echo "PostgreSQL is missing; run as root to install it" >&2; exit 1; }
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q postgresql >/dev/null
fi
bin="$(bindir)"

# Runs a command as the postgres user (the server refuses root).
as_pg() { if [ "$(id -u)" = 0 ]; then su postgres -s /bin/sh -c "$1"; else sh -c "$1"; fi; }

# Data folder: the repo's ignored .data/ when postgres can reach it, else under /tmp; both keyed by port.
data="$root/.data/pg-$port"
if [ "$(id -u)" = 0 ]; then
  mkdir -p "$root/.data"
  as_pg "test -x '$root/.data'" 2>/dev/null || data="/tmp/lorlatix-pg-$port"
fi
sock="/tmp/lorlatix-pg-sock-$port"

if [ "$cmd" = stop ]; then
  if as_pg "'$bin/pg_ctl' status -D '$data'" >/dev/null 2>&1; then as_pg "'$bin/pg_ctl' stop -D '$data' -m fast -w" >/dev/null; echo stopped
  else echo "not running from $data"; fi
  exit 0
fi

if ! "$bin/pg_isready" -q -h 127.0.0.1 -p "$port"; then
  if [ ! -f "$data/PG_VERSION" ]; then
    mkdir -p "$data"
    [ "$(id -u)" = 0 ] && chown postgres:postgres "$data"
    chmod 700 "$data"
    as_pg "'$bin/initdb' -D '$data' -U postgres -A trust -E UTF8 >/dev/null"
  fi
  mkdir -p "$sock"
  [ "$(id -u)" = 0 ] && chown postgres:postgres "$sock"
  as_pg "'$bin/pg_ctl' start -D '$data' -l '$data/server.log' -w -o \"-c listen_addresses=127.0.0.1 -p $port -k '$sock'\"" >/dev/null \
    || { tail -n 20 "$data/server.log" >&2; exit 1; }
fi

psql=("$bin/psql" -h 127.0.0.1 -p "$port" -U postgres -v ON_ERROR_STOP=1 -q)
[ "$("${psql[@]}" -d postgres -tAc "SELECT 1 FROM pg_database WHERE datname = 'lorlatix'")" = 1 ] \
  || "${psql[@]}" -d postgres -c "CREATE DATABASE lorlatix"
PGOPTIONS='-c client_min_messages=warning' "${psql[@]}" -d lorlatix -f "$schema"
echo "Host=127.0.0.1;Port=$port;Database=lorlatix;Username=postgres"

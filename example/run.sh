#!/usr/bin/env bash
# Runs the example: starts PostgreSQL (stubs/postgres.sh) and the stand-in service on port 5087 when they
# are not running, leaves them running (so an index made by `full` stays for `search`), then runs one command.
# Usage: example/run.sh <data.json> [--changes changes.json] <command> [args]   |   example/run.sh stop
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
data="$root/.data"; pidfile="$data/example-service.pid"; port=5087
up() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

if [ "${1:-}" = stop ]; then
  if [ -f "$pidfile" ]; then kill -- "-$(cat "$pidfile")" 2>/dev/null && echo "service stopped" || echo "service not running"; rm -f "$pidfile"
  else echo "service not started by this script"; fi
  bash "$root/stubs/postgres.sh" stop
  exit 0
fi
[ $# -ge 2 ] || { echo "usage: $0 <data.json> [--changes changes.json] full|incremental|orders|sitemap|menu|search <keyword>|autocomplete <keyword>|recommend|identify <user> <visitor> | $0 stop" >&2; exit 2; }

mkdir -p "$data"
up 55432 || bash "$root/stubs/postgres.sh" start >/dev/null
if ! up "$port"; then
  echo "starting the stand-in service on http://localhost:$port (log: .data/example-service.log)"
  # Own process group, so `stop` ends dotnet run and the service it started.
  setsid nohup dotnet run --project "$root/stubs/LorlatixService" -- --urls "http://localhost:$port" \
    --engine en-us:example-en-key:example-en-tracking --engine sv-se:example-sv-key:example-sv-tracking \
    >"$data/example-service.log" 2>&1 </dev/null &
  echo $! >"$pidfile"
  for _ in $(seq 120); do up "$port" && break; sleep 1; done
  up "$port" || { tail -n 20 "$data/example-service.log" >&2; exit 1; }
fi
# Built first, quietly (the build's warnings go to the log), so the output is the program's.
dotnet build "$root/example" -v q -nologo >"$data/example-build.log" 2>&1 || { cat "$data/example-build.log" >&2; exit 1; }
exec dotnet run --no-build --project "$root/example" -- "$@"

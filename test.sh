#!/usr/bin/env bash
# The build-and-test command: starts PostgreSQL for the queue-table tests (stubs/postgres.sh, installing it
# where missing), builds the solution and runs every test, then stops the database if this run started it.
# A LORLATIX_DB already set names the database to use instead; LORLATIX_PG_PORT picks the port (default 55432).
set -euo pipefail
cd "$(dirname "$0")"

if [ -z "${LORLATIX_DB:-}" ]; then
  port="${LORLATIX_PG_PORT:-55432}"
  # Only what this run starts is stopped at the end: a server already answering on the port is left alone.
  if ! (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
    trap 'bash stubs/postgres.sh stop "$port" >/dev/null || true' EXIT
  fi
  LORLATIX_DB="$(bash stubs/postgres.sh start "$port" | tail -n 1)"
  export LORLATIX_DB
fi

set +e
dotnet test Lorlatix.sln 2>&1 | tee .test-output.log
status=${PIPESTATUS[0]}
set -e
# One plain closing line over all test projects.
awk '/(Passed|Failed)! +- Failed:/ { gsub(",", ""); f += $4; p += $6 } END { printf "tests: %d passed, %d failed\n", p, f }' .test-output.log
rm -f .test-output.log
exit "$status"

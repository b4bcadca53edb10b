#!/usr/bin/env bash
# The build-and-test command: builds the solution and runs every test.
set -euo pipefail
cd "$(dirname "$0")"

set +e
dotnet test Lorlatix.sln 2>&1 | tee .test-output.log
status=${PIPESTATUS[0]}
set -e
# One plain closing line over all test projects.
awk '/(Passed|Failed)! +- Failed:/ { gsub(",", ""); f += $4; p += $6 } END { printf "tests: %d passed, %d failed\n", p, f }' .test-output.log
rm -f .test-output.log
exit "$status"

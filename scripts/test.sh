#!/usr/bin/env bash
# Builds every project and runs every test. Starts what the tests need (MariaDB, Firebird and the
# web host, all on 127.0.0.1) and stops them afterwards.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Program.sln
trap 'scripts/stop.sh' EXIT
scripts/start.sh --no-build
mkdir -p run
: > run/test.log
status=0
for project in tests/*/*.Tests.csproj; do
  dotnet test "$project" --no-build 2>&1 | tee -a run/test.log || status=1
done
passed=$(grep -oE 'Passed: +[0-9]+' run/test.log | awk '{s+=$2} END {print s+0}')
failed=$(grep -oE 'Failed: +[0-9]+' run/test.log | awk '{s+=$2} END {print s+0}')
echo "tests: $passed passed, $failed failed"
[ "$failed" = 0 ] || status=1
exit $status

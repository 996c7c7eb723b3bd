#!/usr/bin/env bash
# The libraries' example (002 Catalyst, 003 Northwind business objects): builds it and runs it.
# Usage: scripts/example.sh [DATABASE_FILE [TERRITORY_ID DESCRIPTION REGION]]
# The database file (default run/northwind.db) is made from 003's Northwind.sql when missing.
set -euo pipefail
cd "$(dirname "$0")/.."
mkdir -p run
dotnet build 003_NorthwindBusinessObjects/Example/NorthwindExample.csproj > run/example-build.log || { cat run/example-build.log; exit 1; }
exec mono 003_NorthwindBusinessObjects/Example/bin/Debug/net48/NorthwindExample.exe "${@:-run/northwind.db}"

#!/usr/bin/env bash
# Starts the program: the databases and both web applications behind one web server on
# http://127.0.0.1:8080 (/AssetManage/ and /RelatorioIntegracao/). Builds first unless --no-build.
set -euo pipefail
cd "$(dirname "$0")/.."
[ "${1:-}" = --no-build ] || dotnet build Program.sln
mkdir -p run
for part in db web; do
  if [ -x "scripts/$part.sh" ]; then "scripts/$part.sh" start; fi
done

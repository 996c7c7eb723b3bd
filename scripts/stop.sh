#!/usr/bin/env bash
# Stops what scripts/start.sh started.
cd "$(dirname "$0")/.."
for part in web db; do
  if [ -x "scripts/$part.sh" ]; then "scripts/$part.sh" stop; fi
done
exit 0

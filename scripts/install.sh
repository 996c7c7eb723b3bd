#!/usr/bin/env bash
# Installs what a fresh Debian 12 machine needs to build, test and run the program.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
apt-get update
apt-get install -y mono-complete mono-fastcgi-server4 nginx-light mariadb-server firebird3.0-server sqlite3
command -v npm >/dev/null || apt-get install -y nodejs npm

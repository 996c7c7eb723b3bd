#!/usr/bin/env bash
# db.sh start|stop: MariaDB and Firebird 3 on 127.0.0.1 for RelatorioIntegracao (004), data under run/.
# start makes the ConnectionEntity database (MariaDB "relatorio") and the Firebird database
# run/firebird/relatorio.fdb (user RELATORIO, password relatorio) from the schema script when missing.
set -euo pipefail
cd "$(dirname "$0")/.."
run="$PWD/run"
schema="$PWD/004_RelatorioIntegracaoControllers/App_Data/Schema.sql"
my="$run/mariadb"
fb="$run/firebird"
fdb="$fb/relatorio.fdb"

alive() { [ -f "$1" ] && kill -0 "$(cat "$1")" 2>/dev/null; }

start_mariadb() {
  if alive "$run/mariadb.pid"; then return; fi
  if [ ! -d "$my/mysql" ]; then
    mkdir -p "$my"
    mariadb-install-db --user=root --datadir="$my" --auth-root-authentication-method=normal --skip-test-db >"$run/mariadb-install.log" 2>&1
  fi
  mariadbd --no-defaults --user=root --datadir="$my" --bind-address=127.0.0.1 --port=3306 \
    --socket="$my/mysql.sock" --character-set-server=utf8mb4 >"$run/mariadb.log" 2>&1 9>&- &
  echo $! >"$run/mariadb.pid"
  for _ in $(seq 60); do
    mariadb-admin --socket="$my/mysql.sock" -uroot ping >/dev/null 2>&1 && break
    sleep 1
  done
  if ! mariadb --socket="$my/mysql.sock" -uroot -e "USE relatorio" 2>/dev/null; then
    mariadb --socket="$my/mysql.sock" -uroot -e "CREATE DATABASE relatorio CHARACTER SET utf8mb4"
    mariadb --socket="$my/mysql.sock" -uroot relatorio <"$schema"
  fi
}

start_firebird() {
  if alive "$run/firebird.pid"; then return; fi
  mkdir -p "$fb" /run/firebird3.0
  chown firebird:firebird "$fb" /run/firebird3.0
  # The server runs as firebird: it must be able to reach run/firebird.
  d="$fb"; while ! setpriv --reuid=firebird --regid=firebird --init-groups test -x "$fb" && [ "$d" != / ]; do d=$(dirname "$d"); chmod o+x "$d"; done
  if [ ! -f "$fdb" ]; then
    # Embedded (no server running yet): make the user, then the database owned by it, then the tables.
    printf "CREATE DATABASE '%s' PAGE_SIZE 8192 DEFAULT CHARACTER SET UTF8;\nCREATE OR ALTER USER RELATORIO PASSWORD 'relatorio' USING PLUGIN Srp;\nCOMMIT;\n" "$fdb" |
      setpriv --reuid=firebird --regid=firebird --init-groups isql-fb -q -user SYSDBA >"$run/firebird-create.log" 2>&1
    rm -f "$fdb"
    { printf "CREATE DATABASE '%s' PAGE_SIZE 8192 DEFAULT CHARACTER SET UTF8;\n" "$fdb"; cat "$schema"; printf "\nCOMMIT;\n"; } |
      setpriv --reuid=firebird --regid=firebird --init-groups isql-fb -q -user RELATORIO >>"$run/firebird-create.log" 2>&1
  fi
  setpriv --reuid=firebird --regid=firebird --init-groups /usr/sbin/firebird >"$run/firebird.log" 2>&1 9>&- &
  echo $! >"$run/firebird.pid"
  for _ in $(seq 60); do
    (exec 3<>/dev/tcp/127.0.0.1/3050) 2>/dev/null && break
    sleep 1
  done
}

stop_one() {
  if alive "$run/$1.pid"; then
    kill "$(cat "$run/$1.pid")"
    for _ in $(seq 30); do alive "$run/$1.pid" || break; sleep 1; done
  fi
  rm -f "$run/$1.pid"
}

mkdir -p "$run"
exec 9>"$run/db.lock"
flock 9 # one start or stop at a time
case "${1:-}" in
  start) start_mariadb; start_firebird ;;
  stop) stop_one firebird; stop_one mariadb ;;
  *) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac

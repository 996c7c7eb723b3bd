#!/usr/bin/env bash
# web.sh start|stop: the web host. One fastcgi-mono-server4 serves both web applications
# (/AssetManage/ and /RelatorioIntegracao/) behind nginx on http://127.0.0.1:8080 (scripts/nginx.conf).
# Pids, logs and temp files go to run/web/. start also makes AssetManage's SQLite database when missing.
set -euo pipefail
cd "$(dirname "$0")/.."
root=$(pwd)
run=$root/run/web

stop() {
  for name in nginx fastcgi; do
    if [ -f "$run/$name.pid" ]; then
      pid=$(cat "$run/$name.pid")
      kill "$pid" 2>/dev/null || true
      for _ in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
      rm -f "$run/$name.pid"
    fi
  done
}

start() {
  stop
  mkdir -p "$run/tmp" "$run/home" "$run/www"
  db=001_AssetManage/src/App_Data/AssetManage.db
  [ -f "$db" ] || sqlite3 "$db" < 001_AssetManage/src/App_Data/AssetManage.sql
  rm -f "$run/fastcgi.sock"
  MONO_DISABLE_SHARED_AREA=1 TMPDIR="$run/tmp" HOME="$run/home" nohup fastcgi-mono-server4 \
    --applications="/AssetManage:$root/001_AssetManage/src,/RelatorioIntegracao:$root/004_RelatorioIntegracaoControllers" \
    --socket="unix:$run/fastcgi.sock" --logfile="$run/fastcgi.log" --loglevels=Standard \
    > "$run/fastcgi.out" 2>&1 < /dev/null &
  echo $! > "$run/fastcgi.pid"
  sed -e "s#@RUN@#$run#g" -e "s#@USER@#$(id -un) $(id -gn)#" scripts/nginx.conf > "$run/nginx.conf"
  nginx -e "$run/nginx-error.log" -c "$run/nginx.conf"
  # Wait until the server answers (the first request compiles the pages).
  for _ in $(seq 90); do
    code=$(curl -s -o /dev/null -w '%{http_code}' --max-time 60 http://127.0.0.1:8080/AssetManage/Manage/Manage.aspx || true)
    case "$code" in 000|502|503|504) sleep 1 ;; *) echo "web: http://127.0.0.1:8080/AssetManage/ answers $code"; return 0 ;; esac
  done
  echo "web: no answer from http://127.0.0.1:8080/ (see $run)" >&2
  return 1
}

case "${1:-}" in
  start) start ;;
  stop) stop ;;
  *) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac

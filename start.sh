#!/usr/bin/env bash
# Builds the service and serves it at http://127.0.0.1:$PORT/MapShare until it is stopped.
set -e
cd "$(dirname "$0")"
PORT=${PORT:-8080} FCGI_PORT=${FCGI_PORT:-9000}
dotnet build src -nologo -v q
run=$(mktemp -d)
cat >"$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log stderr;
events {}
http {
    server {
        listen 127.0.0.1:$PORT;
        root $PWD/src;
        location / {
            include /etc/nginx/fastcgi.conf;
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
        }
    }
}
CONF
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:$FCGI_PORT & fcgi=$!
nginx -p "$run" -c "$run/nginx.conf" & web=$!
trap 'kill $fcgi $web 2>/dev/null; wait; rm -rf "$run"' EXIT
trap exit INT TERM
wait -n

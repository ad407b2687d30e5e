#!/bin/sh
# Builds the module, starts mono-fastcgi-server4 and nginx on 127.0.0.1 (web root src/), creates
# the SQLite database from the schema files when it is missing, and prints the address.
# PORT (default 8080) and FCGI_PORT (default 9000) choose the ports. Ctrl-C stops both.
set -e
cd "$(dirname "$0")"
ROOT="$PWD"
PORT="${PORT:-8080}"
FCGI_PORT="${FCGI_PORT:-9000}"
dotnet build src/AccessControl.csproj -nologo -v q
mkdir -p run
sed "s|@ROOT@|$ROOT/src|g; s|@RUN@|$ROOT/run|g; s|@PORT@|$PORT|g; s|@FCGI@|$FCGI_PORT|g" nginx.conf > run/nginx.conf
MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:"$FCGI_PORT" > run/fastcgi.log 2>&1 &
FCGI=$!
nginx -c "$ROOT/run/nginx.conf" -p "$ROOT/run" -g "daemon off;" &
NGINX=$!
trap 'kill $NGINX $FCGI 2>/dev/null' INT TERM EXIT
# the first page load signs the user in, which creates the database when it is missing
for i in $(seq 1 60); do
  if curl -sf -o /dev/null "http://127.0.0.1:$PORT/Default.aspx"; then break; fi
  sleep 1
done
echo "Access Control is running at http://127.0.0.1:$PORT/Default.aspx"
wait $NGINX

#!/usr/bin/env bash
# Starts TELVILIO with all it needs on this machine: PostgreSQL behind the SQL Server stand-in
# (stubs/SqlServer, applying 003_V2BackendTutorial/sql on an empty database), Redis, the MongoDB
# stand-in (stubs/Mongo), the outside-service stand-ins (stubs/Services), fastcgi-mono-server4 with
# 002_TELVILIOAPI as the application root, and nginx on 127.0.0.1:8080.
# Installs the Debian packages it lacks and builds the solution when it is not built yet.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
run="$root/.run"
mkdir -p "$run"
export DEBIAN_FRONTEND=noninteractive DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

need=()
for p in mono-complete mono-fastcgi-server4 nginx-light postgresql redis-server libgdiplus fonts-dejavu-core openssl ca-certificates; do
  dpkg -s "$p" >/dev/null 2>&1 || need+=("$p")
done
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  apt-get install -y -qq "${need[@]}" >/dev/null
fi

[ -f "$root/002_TELVILIOAPI/bin/TELVILIO.API.dll" ] || dotnet build "$root/TELVILIO.sln" -nologo -clp:ErrorsOnly

wait_port() { for i in $(seq 1 240); do (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null && return 0; sleep 0.5; done; echo "port $1 did not open" >&2; return 1; }
# stops what an earlier start wrote to a pid file, and waits (up to 10 s) until it has ended
stop_pid() { local p; p=$(cat "$1" 2>/dev/null) && kill "$p" 2>/dev/null && for i in $(seq 1 100); do kill -0 "$p" 2>/dev/null || break; sleep 0.1; done; rm -f "$1"; }

# SQL Server stand-in over PostgreSQL
TDS_OUT="$run/sqlserver" bash "$root/stubs/SqlServer/start.sh"

# Redis
if ! (exec 3<>/dev/tcp/127.0.0.1/6379) 2>/dev/null; then
  redis-server --bind 127.0.0.1 --port 6379 --daemonize yes --dir "$run" --logfile "$run/redis.log"
  wait_port 6379
fi
# Redis caches rows of the databases: empty it when the stand-in has just built them anew
if grep -q '^\[sqlserver\] applying ' "$run/sqlserver/server.log"; then redis-cli -p 6379 flushall >/dev/null; fi

# MongoDB stand-in
stop_pid "$run/mongo/mongostub.pid"
bash "$root/stubs/Mongo/start.sh" "$run/mongo"

# Outside services stand-in (Midtrans, BNI gateway over https, QRIS, WhatsApp, WA-Blast, utility app)
bash "$root/stubs/Services/setup-tls.sh" "$run/tls" >/dev/null
stop_pid "$run/services.pid"
nohup python3 "$root/stubs/Services/services.py" --port 8091 --https-port 443 \
  --cert "$run/tls/host.crt" --key "$run/tls/host.key" --log "$run/services-messages.jsonl" >"$run/services.log" 2>&1 &
echo $! >"$run/services.pid"
wait_port 8091

# The application: fastcgi-mono-server4 + nginx
mkdir -p "$root/002_TELVILIOAPI/Logs" "$root/002_TELVILIOAPI/App_Data/Export/ExcelSoal"
stop_pid "$run/fastcgi.pid"
nohup fastcgi-mono-server4 /applications=/:"$root/002_TELVILIOAPI" /socket=tcp:127.0.0.1:9000 /printlog=True >"$run/fastcgi.log" 2>&1 &
echo $! >"$run/fastcgi.pid"
wait_port 9000
sed "s#@ROOT@#$root/002_TELVILIOAPI#g; s#@RUN@#$run#g" "$root/nginx.conf" >"$run/nginx.conf"
stop_pid "$run/nginx.pid"
nginx -c "$run/nginx.conf"
wait_port 8080
echo "TELVILIO is up on http://127.0.0.1:8080 (logs in $run)"

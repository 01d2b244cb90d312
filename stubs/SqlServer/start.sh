#!/bin/bash
# Starts the SQL Server stand-in (stubs/SqlServer): makes sure a local PostgreSQL cluster runs with the role
# and database it uses, builds the server when its sources changed, starts it in the background on
# 127.0.0.1:1433 (schema scripts from 003_V2BackendTutorial/sql) and waits until it accepts connections.
# Extra arguments go to the server (e.g. --reset). Environment: TDS_PORT, TDS_OUT (build folder), TDS_LOG.
set -e
here=$(cd "$(dirname "$0")" && pwd)
root=$(cd "$here/../.." && pwd)
port=${TDS_PORT:-1433}
out=${TDS_OUT:-/tmp/sqlserver-stub}
log=${TDS_LOG:-$out/server.log}

if ! command -v pg_ctlcluster >/dev/null 2>&1; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
ver=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_lsclusters -h | grep -q "^$ver  *main" || pg_createcluster "$ver" main >/dev/null
pg_lsclusters -h | grep "^$ver  *main" | grep -q online || pg_ctlcluster "$ver" main start
for i in $(seq 1 60); do pg_isready -q -h 127.0.0.1 && break; sleep 0.5; done
psql_su() { su postgres -c "psql -qtA -c \"$1\""; }
[ "$(psql_su "SELECT 1 FROM pg_roles WHERE rolname = 'tds'")" = 1 ] || psql_su "CREATE ROLE tds SUPERUSER LOGIN PASSWORD 'tds'"
[ "$(psql_su "SELECT 1 FROM pg_database WHERE datname = 'telvilio'")" = 1 ] || psql_su "CREATE DATABASE telvilio OWNER tds"

mkdir -p "$out"
if [ ! -f "$out/SqlServerStub.dll" ] || [ -n "$(find "$here" -maxdepth 1 \( -name '*.cs' -o -name '*.csproj' \) -newer "$out/SqlServerStub.dll")" ]; then
  dotnet build "$here/SqlServer.csproj" -c Release -o "$out" -nologo -v q >"$out/build.log" 2>&1 || { cat "$out/build.log"; exit 1; }
fi

if [ -f "$out/server.pid" ] && kill -0 "$(cat "$out/server.pid")" 2>/dev/null; then
  kill "$(cat "$out/server.pid")"; sleep 0.5
fi
nohup dotnet "$out/SqlServerStub.dll" --port "$port" --schema "$root/003_V2BackendTutorial/sql" "$@" >"$log" 2>&1 &
echo $! >"$out/server.pid"
for i in $(seq 1 240); do
  if (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; then echo "SQL Server stand-in listening on 127.0.0.1:$port (log $log)"; exit 0; fi
  kill -0 "$(cat "$out/server.pid")" 2>/dev/null || { cat "$log"; exit 1; }
  sleep 0.5
done
cat "$log"; exit 1

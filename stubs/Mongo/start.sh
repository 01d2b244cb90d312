#!/usr/bin/env bash
# Starts stubs/Mongo (the stand-in for MongoDB) in the background on 127.0.0.1:27017 and waits for the port.
# Usage: stubs/Mongo/start.sh [data-folder]   (default: stubs/Mongo/data; the documents stay there across restarts)
set -e
here="$(cd "$(dirname "$0")" && pwd)"
data="${1:-$here/data}"
port="${MONGO_PORT:-27017}"
if (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; then echo "mongo stub: port $port already open"; exit 0; fi
if [ ! -f "$here/bin/MongoStub.dll" ] || [ -n "$(find "$here" -maxdepth 1 -newer "$here/bin/MongoStub.dll" \( -name '*.cs' -o -name '*.csproj' \))" ]; then
  dotnet build "$here/MongoStub.csproj" -c Release -o "$here/bin" -nologo -v q
fi
mkdir -p "$data"
nohup dotnet "$here/bin/MongoStub.dll" "$data" "$port" >"$data/mongostub.log" 2>&1 &
echo $! >"$data/mongostub.pid"
for i in $(seq 1 100); do
  if (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; then echo "mongo stub: listening on 127.0.0.1:$port (pid $(cat "$data/mongostub.pid"))"; exit 0; fi
  sleep 0.2
done
echo "mongo stub: did not start, see $data/mongostub.log" >&2; exit 1

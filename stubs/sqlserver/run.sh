#!/bin/bash
# Starts/stops the SQL Server stand-in (a TDS server over SQLite, see Server.cs).
#   bash stubs/sqlserver/run.sh [port=1433] [datadir=/tmp/sql1433]   build if needed, start in the background
#   bash stubs/sqlserver/run.sh stop [datadir=/tmp/sql1433]
# On start, every edu.zennelor.Zaldetor/db/*.sql whose first line is "-- catalog: NAME" runs
# into catalog NAME when that catalog is new (file-name order).
set -e
here="$(cd "$(dirname "$0")" && pwd)"
root="$(cd "$here/../.." && pwd)"
if [ "$1" = stop ]; then
    dir="${2:-/tmp/sql1433}"
    if [ -f "$dir/server.pid" ]; then
        pid="$(cat "$dir/server.pid")"
        kill "$pid" 2>/dev/null || true
        for _ in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
        rm -f "$dir/server.pid"
    fi
    exit 0
fi
port="${1:-1433}"
dir="${2:-/tmp/sql1433}"
mkdir -p "$dir"
dll="$here/bin/Release/net10.0/sqlserver-stub.dll"
if [ ! -f "$dll" ] || [ -n "$(find "$here" -maxdepth 1 \( -name '*.cs' -o -name '*.csproj' \) -newer "$dll")" ]; then
    dotnet build "$here/SqlServerStub.csproj" -c Release -nologo -v q >"$dir/build.log" 2>&1 || { cat "$dir/build.log"; exit 1; }
fi
if [ -f "$dir/server.pid" ] && kill -0 "$(cat "$dir/server.pid")" 2>/dev/null; then
    echo "already running (pid $(cat "$dir/server.pid"))"; exit 0
fi
rm -f "$dir/server.ready"
nohup dotnet "$dll" "$port" "$dir" "$root/edu.zennelor.Zaldetor/db" >>"$dir/server.log" 2>&1 </dev/null &
echo $! >"$dir/server.pid"
for _ in $(seq 600); do
    # the server writes server.ready once it listens
    if [ -f "$dir/server.ready" ]; then echo "SQL Server stand-in on 127.0.0.1,$port (data $dir, log $dir/server.log)"; exit 0; fi
    kill -0 "$(cat "$dir/server.pid")" 2>/dev/null || { echo "stand-in failed to start:"; tail -20 "$dir/server.log"; rm -f "$dir/server.pid"; exit 1; }
    sleep 0.1
done
echo "stand-in did not listen on $port"; exit 1

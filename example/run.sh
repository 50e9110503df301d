#!/usr/bin/env bash
# Builds, starts the stand-in application server in the background, runs the example against it
# and stops the stand-in.
set -e
cd "$(dirname "$0")/.."
dotnet build -v q -nologo
log=$(mktemp)
mono stubs/AppServer/bin/Debug/net48/AppServer.exe 8010 > "$log" 2>&1 &
server=$!
trap 'kill $server; cat "$log"; rm -f "$log"' EXIT
until grep -q Escuchando "$log"; do kill -0 $server; sleep 0.2; done
mono example/bin/Debug/net48/Example.exe localhost:8010

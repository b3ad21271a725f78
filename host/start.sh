#!/usr/bin/env bash
# Builds, starts the game-server stand-in on a free loopback port, runs the start scene against it, stops the server.
#   host/start.sh [device folder]   (default: a new one; the server keeps its accounts only while it runs)
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Selrolor.sln -v q -nologo

log=$(mktemp)
dotnet stubs/BelviniaServer/bin/Debug/net10.0/BelviniaServer.dll --urls http://127.0.0.1:0 --data data \
    --public-url https://platform.example > "$log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null; rm -f "$log"' EXIT

until url=$(grep -o 'BelviniaServer ready on http://[0-9.:]*' "$log" | awk '{print $4}') && [ -n "$url" ]; do
    kill -0 $server 2>/dev/null || { cat "$log"; exit 1; }
    sleep 0.2
done

HOST_MAP="platform.example=$url" dotnet host/bin/Debug/net10.0/Host.dll "$@"

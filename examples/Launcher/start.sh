#!/usr/bin/env bash
# Starts the app in the terminal: builds the launcher (and the listings server stand-in), serves the listings on a
# free local port, points the app at it and runs the launcher with this script's standard input.
cd "$(dirname "$0")/../.." || exit 1
out=$(dotnet build examples/Launcher/Launcher.csproj -nologo 2>&1) || { echo "$out" >&2; exit 1; }

answers() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
port=$((20000 + RANDOM % 20000))
while answers $port; do port=$((port + 1)); done

dotnet stubs/ListingsServer/bin/Debug/net10.0/ListingsServer.dll --urls http://127.0.0.1:$port </dev/null >/dev/null 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for _ in $(seq 300); do answers $port && break; sleep 0.1; done
answers $port || { echo "the listings server did not start" >&2; exit 1; }

export TVGUIDE_SCHEDULE_URL=http://127.0.0.1:$port/tv/schedule/
export TVGUIDE_SEARCH_URL=http://127.0.0.1:$port/api/Search
dotnet examples/Launcher/bin/Debug/net10.0/Launcher.dll

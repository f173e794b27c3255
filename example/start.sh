#!/usr/bin/env bash
# Starts the Evsarix server stand-in from stubs/ on 127.0.0.1:8642, runs the example against it,
# then stops the server.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build stubs/EvsarixServer/EvsarixServer.csproj -nologo -v q
dotnet build example/Example.csproj -nologo -v q
dotnet stubs/EvsarixServer/bin/Debug/net10.0/EvsarixServer.dll 8642 &
server=$!
trap 'kill $server' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/8642) 2>/dev/null; do sleep 0.2; done
dotnet example/bin/Debug/net10.0/Example.dll

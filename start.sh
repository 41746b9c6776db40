#!/usr/bin/env bash
# Builds everything, starts the stand-ins of stubs/Services (http://localhost:5080) and then the server from its
# output folder; arguments go to the server, e.g. --serverport 5002. The stand-ins stop with the server.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build PriraRen.sln -v q -nologo
dotnet stubs/Services/bin/Debug/net10.0/StubServices.dll &
stubs=$!
trap 'kill $stubs 2>/dev/null' EXIT
cd 005_PriraRenServer/bin/Debug/net10.0
dotnet PriraRen.Server.dll "$@"

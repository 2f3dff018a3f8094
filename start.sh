#!/usr/bin/env bash
# Starts the service stand-in and the app on the stand-in phone together (see README.md).
set -euo pipefail
cd "$(dirname "$0")"
export CALNELOR_STORAGE="${CALNELOR_STORAGE:-$PWD/phone-storage}"
port="${CALNELOR_PORT:-5080}"
export CALNELOR_SERVICE_URL="${CALNELOR_SERVICE_URL:-http://127.0.0.1:$port/Service1.svc}"
dotnet build CalneLor.sln --nologo -v q -clp:ErrorsOnly
mkdir -p "$CALNELOR_STORAGE"
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --urls "http://127.0.0.1:$port" --state "$CALNELOR_STORAGE/server-state.json" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until curl -sf "http://127.0.0.1:$port/Service1.svc/Get_Country" >/dev/null; do sleep 0.2; done
dotnet stubs/Device/bin/Debug/net10.0/Device.dll

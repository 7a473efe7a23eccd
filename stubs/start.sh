#!/usr/bin/env bash
# Starts the stand-in league server on 127.0.0.1:5080 unless one answers there, runs the host (the
# phone's part) against it, and stops the server it started. Extra arguments go to the host,
# for example: stubs/start.sh --data ~/.norlatia-second-user
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build stubs/Host/Host.csproj -v q -nologo >&2
dotnet build stubs/Server/Server.csproj -v q -nologo >&2
server=http://127.0.0.1:5080
started=""
if ! curl -s -o /dev/null "$server/api/players"; then
  dotnet stubs/Server/bin/Debug/net10.0/Server.dll --urls "$server" >&2 &
  started=$!
  trap 'kill $started 2>/dev/null || true' EXIT
  for _ in $(seq 50); do curl -s -o /dev/null "$server/api/players" && break; sleep 0.2; done
fi
dotnet stubs/Host/bin/Debug/net10.0/Host.dll --server "$server" "$@"

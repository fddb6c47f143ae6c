#!/usr/bin/env bash
# The README's start command: makes the certificate, starts the server stand-in (it prints each person's
# registration QR text), then the phone stand-in, which reads commands from standard input.
set -euo pipefail
cd "$(dirname "$0")/.."
eval "$(bash stubs/setup-cert.sh)"
port="${WFM_PORT:-5443}"
dotnet build -v q -nologo stubs/Server/Server.csproj >/dev/null
dotnet build -v q -nologo stubs/Phone/Phone.csproj >/dev/null
Logging__LogLevel__Default=Warning dotnet run --no-build --project stubs/Server -- --urls "https://127.0.0.1:$port" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until curl -sf --cacert "$SSL_CERT_FILE" "https://127.0.0.1:$port/Auth/NoService" >/dev/null; do sleep 0.5; done
sleep 1
dotnet run --no-build --project stubs/Phone

#!/usr/bin/env bash
# Serves the portal (009_ObveRia) with xsp4 on 127.0.0.1 (port $PORT, 8009 by default): builds ObveRia,
# whose build copies ObveRia.dll and everything it uses into 009_ObveRia/web/bin, then runs xsp4 there.
# The database is the connection string "mzdy" of 009_ObveRia/web/web.config.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build 009_ObveRia/ObveRia.csproj -nologo -v q -clp:NoSummary
exec xsp4 --address 127.0.0.1 --port "${PORT:-8009}" --root 009_ObveRia/web --nonstop

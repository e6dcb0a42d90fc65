#!/usr/bin/env bash
# Serves the portal (009_ObveRia) on http://127.0.0.1:8009/: builds ObveRia, whose build copies ObveRia.dll and
# everything it uses into 009_ObveRia/web/bin, then runs Mono's ASP.NET host fastcgi-mono-server4 on
# 009_ObveRia/web (FastCGI on 127.0.0.1:9009) behind nginx (009_ObveRia/nginx.conf). Debian's xsp4 does not
# start under Mono 6.8 (see the README's known limits). The database is the connection string "mzdy" of
# 009_ObveRia/web/web.config.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build 009_ObveRia/ObveRia.csproj -nologo -v q -clp:NoSummary
cd 009_ObveRia
mkdir -p obj/nginx
# The code builds some paths with Windows separators (the login log Logs\Logons.log): Mono maps them.
MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$PWD/web" /socket=tcp:127.0.0.1:9009 &
fcgi=$!
trap 'kill $fcgi' EXIT
nginx -c "$PWD/nginx.conf" -p "$PWD/"

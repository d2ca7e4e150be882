#!/usr/bin/env bash
# Starts the program on this machine: the SQL Server stand-in (schema of 001_Seguranca/sql),
# fastcgi-mono-server4 serving 002_API as IIS would, and nginx in front; prints the URL.
# Stop everything with: kill $(cat run/*.pid)
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
http=${HTTP_PORT:-8080}; fcgi=${FCGI_PORT:-9000}; sql=${SQL_PORT:-14330}
mkdir -p run/tmp
export MONO_IOMAP=all TMPDIR="$root/run/tmp"
dotnet build stubs/sqlserver/SqlServerStub.csproj -nologo -v q
dotnet build 002_API/API.csproj -nologo -v q
sed -i "s/127.0.0.1,[0-9]*;/127.0.0.1,$sql;/" 002_API/Web.config
dotnet stubs/sqlserver/bin/SqlServerStub.dll "$sql" 001_Seguranca/sql > run/sqlserver.log 2>&1 &
echo $! > run/sqlserver.pid
until grep -q '^ready' run/sqlserver.log; do kill -0 "$(cat run/sqlserver.pid)" || exit 1; sleep 0.2; done
fastcgi-mono-server4 /applications=/:"$root/002_API" /socket=tcp:127.0.0.1:$fcgi > run/fastcgi.log 2>&1 &
echo $! > run/fastcgi.pid
sed -e "s|@ROOT@|$root|g" -e "s|@HTTP@|$http|g" -e "s|@FCGI@|$fcgi|g" nginx.conf > run/nginx.conf
nginx -c "$root/run/nginx.conf"
until [ -s run/nginx.pid ]; do sleep 0.2; done
echo "http://127.0.0.1:$http/"

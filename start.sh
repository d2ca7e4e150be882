#!/usr/bin/env bash
# Starts the program on this machine: the SQL Server stand-in (schema of 001_Seguranca/sql), the
# outside services' stand-in (stubs/services: HTTP APIs and SMTP; the ws rows and the mail point at it),
# fastcgi-mono-server4 serving 002_API as IIS would (from a copy in run/app), and nginx in front; prints the URL.
# Stop everything with: kill $(cat run/*.pid)
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
http=${HTTP_PORT:-8080}; fcgi=${FCGI_PORT:-9000}; sql=${SQL_PORT:-14330}
svc=${SERVICES_PORT:-9100}; smtp=${SMTP_PORT:-2525}
mkdir -p run/tmp
export MONO_IOMAP=all TMPDIR="$root/run/tmp"
dotnet build stubs/sqlserver/SqlServerStub.csproj -nologo -v q
dotnet build stubs/services/ServicesStub.csproj -nologo -v q
dotnet build 002_API/API.csproj -nologo -v q
# the application as IIS would have it (bin, Global.asax, Web.config), its Web.config at this run's ports
rm -rf run/app && mkdir -p run/app && cp -r 002_API/bin 002_API/Global.asax 002_API/Web.config run/app/
sed -i "s/127.0.0.1,[0-9]*;/127.0.0.1,$sql;/" run/app/Web.config
sed -i -E "s/(key=\"(portagmail|portaFRT_AWS)\" value=\")[0-9]*/\1$smtp/" run/app/Web.config
# every address on this machine: the services stand-in's (9100) and the program's own (8080)
sed -i -e "s|http://127\.0\.0\.1:9100/|http://127.0.0.1:$svc/|g" -e "s|http://127\.0\.0\.1:8080/|http://127.0.0.1:$http/|g" run/app/Web.config
# the schema, with the ws rows (seeded at the services stand-in's port 9100) at this run's port
rm -rf run/sql && mkdir -p run/sql && cp 001_Seguranca/sql/*.sql run/sql/
sed -i -e "s|127\.0\.0\.1:9100/|127.0.0.1:$svc/|g" -e "s|127\.0\.0\.1:8080/|127.0.0.1:$http/|g" run/sql/*.sql
dotnet stubs/sqlserver/bin/SqlServerStub.dll "$sql" run/sql > run/sqlserver.log 2>&1 &
echo $! > run/sqlserver.pid
until grep -q '^ready' run/sqlserver.log; do kill -0 "$(cat run/sqlserver.pid)" || exit 1; sleep 0.2; done
dotnet stubs/services/bin/ServicesStub.dll "$svc" "$smtp" > run/services.log 2>&1 &
echo $! > run/services.pid
until grep -q '^ready' run/services.log; do kill -0 "$(cat run/services.pid)" || exit 1; sleep 0.2; done
# mail sent over SSL (STARTTLS) reaches the stand-in's own certificate: put in the host's Mono trust store
mkdir -p run/mono/.mono/new-certs/Trust
curl -sf "http://127.0.0.1:$svc/smtp/certificado" > run/stand-in.pem
cp run/stand-in.pem "run/mono/.mono/new-certs/Trust/$(openssl x509 -hash -noout -in run/stand-in.pem).0"
XDG_CONFIG_HOME="$root/run/mono" fastcgi-mono-server4 /applications=/:"$root/run/app" /socket=tcp:127.0.0.1:$fcgi > run/fastcgi.log 2>&1 &
echo $! > run/fastcgi.pid
sed -e "s|@ROOT@|$root|g" -e "s|@HTTP@|$http|g" -e "s|@FCGI@|$fcgi|g" nginx.conf > run/nginx.conf
nginx -c "$root/run/nginx.conf"
until [ -s run/nginx.pid ]; do sleep 0.2; done
echo "http://127.0.0.1:$http/"

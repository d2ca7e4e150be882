#!/usr/bin/env bash
# Builds everything (stand-ins, library, API) and runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build stubs/sqlserver/SqlServerStub.csproj -nologo -v q
dotnet build stubs/services/ServicesStub.csproj -nologo -v q
dotnet test tests/Tests.csproj -nologo

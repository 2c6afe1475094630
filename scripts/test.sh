#!/usr/bin/env bash
# Builds the site, starts it on fresh databases, and runs the tests against it.
set -e
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build src/Onsite_Server.csproj -nologo -v q
bash scripts/start.sh --fresh
dotnet test tests/Onsite.Tests.csproj -nologo

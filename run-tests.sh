#!/usr/bin/env bash
# Builds the whole solution, starts the services the tests need and runs every test (the README's test command).
set -eo pipefail
cd "$(dirname "$0")"
dotnet build LanviNo.sln -nologo -v q
source services.sh
dotnet test tests/LanviNo.Tests/LanviNo.Tests.csproj --no-build -nologo 2>&1 | tee ${TMPDIR:-/tmp}/lanvino-test.log
grep -E '^(Passed|Failed)!' ${TMPDIR:-/tmp}/lanvino-test.log | sed -E 's/.*Failed: +([0-9]+), Passed: +([0-9]+).*/\2 passed, \1 failed/'

#!/usr/bin/env bash
# Builds the solution and runs every test.
set -euo pipefail
cd "$(dirname "$0")"
dotnet test GalsaZa.sln
# 003's Explorer adapter needs COM interop, which here only Mono has: its tests (net48) run under Mono.
dotnet build tests/GalsaZa.Explorer.Tests
mono "$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/GalsaZa.Explorer.Tests/bin/Debug/net48/GalsaZa.Explorer.Tests.dll


#!/usr/bin/env bash
# Builds every part, the stand-ins (the native one with gcc) and the tests, then runs the tests
# under Mono inside a virtual display (WinForms needs one).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build GameFrameworks.sln
xvfb-run -a dotnet test tests/Tests.csproj --no-build

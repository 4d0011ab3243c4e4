#!/usr/bin/env bash
# Builds every project and runs every test: the net10.0 tests, then the tray's net48 tests under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build all.slnx
dotnet test tests/Tests.csproj --no-build
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/Tray/bin/Debug/net48/TrayTests.dll

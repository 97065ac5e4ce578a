#!/usr/bin/env bash
# Builds the whole suite and runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build DeSleeper.slnx
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net462/xunit.console.exe" tests/bin/Debug/Tests.dll

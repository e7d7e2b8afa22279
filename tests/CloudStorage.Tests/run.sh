#!/usr/bin/env bash
# Builds the CloudStorage library and its net48 tests, then runs them under Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build CloudStorage.Tests.csproj -c Release
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  bin/Release/net48/CloudStorage.Tests.dll -noshadow

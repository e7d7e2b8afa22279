#!/usr/bin/env bash
# Builds the CloudStorage library and its net48 tests, then runs them under Mono.
# The certificate selector tests open forms, so xunit runs under a virtual display (xvfb-run),
# with the current user's certificate stores (Mono: $XDG_CONFIG_HOME/.mono/certs) in a temporary directory.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build CloudStorage.Tests.csproj -c Release
export XDG_CONFIG_HOME="$(mktemp -d)"
trap 'rm -rf "$XDG_CONFIG_HOME"' EXIT
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  bin/Release/net48/CloudStorage.Tests.dll -noshadow "$@"

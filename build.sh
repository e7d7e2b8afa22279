#!/usr/bin/env bash
# One entry point: ./build.sh test   builds every part in the build and runs all tests
#                  ./build.sh start  starts the RalraVel agent with the stand-in Proxmox host from stubs/
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

native() {   # stand-in for kernel32's INI functions, placed beside the program (stubs/kernel32)
  mkdir -p "$1"
  gcc -shared -fPIC -O2 -o "$1/libkernel32.so" stubs/kernel32/kernel32.c
  ln -sf libkernel32.so "$1/kernel32.dll.so"   # IniFile imports it both as "kernel32" and "kernel32.dll"
}

case "${1:-test}" in
  build)
    dotnet build 001_RalraVel/RalraVel.csproj -c Release
    native 001_RalraVel/bin/Release/net10.0
    ;;
  test)
    dotnet build tests/RalraVel.Tests/RalraVel.Tests.csproj -c Release
    native tests/RalraVel.Tests/bin/Release/net10.0
    stubs/pve/start.sh   # the stand-in Proxmox VE host the tests run the jobs against (/tmp/pvestub.env)
    trap stubs/pve/stop.sh EXIT
    dotnet test tests/RalraVel.Tests/RalraVel.Tests.csproj -c Release --no-build
    [ -d stubs/s3/node_modules/s3rver ] || npm ci --prefix stubs/s3 --no-audit --no-fund   # s3rver, the S3 stand-in the tests start
    bash tests/CloudStorage.Tests/run.sh   # the net48 library and its tests, under Mono (and Xvfb)
    dotnet build examples/CertificateEditor/CertificateEditor.csproj -c Release
    ;;
  start)
    "$0" build
    stubs/pve/start.sh   # the stand-in Proxmox VE host (stubs/pve), left running
    exec dotnet 001_RalraVel/bin/Release/net10.0/RalraVel.dll
    ;;
  example)   # the certificate selector opened from a PropertyGrid (needs a display, e.g. xvfb-run)
    dotnet build examples/CertificateEditor/CertificateEditor.csproj -c Release
    exec mono examples/CertificateEditor/bin/Release/net48/CertificateEditor.exe
    ;;
  *) echo "usage: $0 [build|test|start|example]"; exit 2 ;;
esac

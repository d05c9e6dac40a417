#!/usr/bin/env bash
# Builds everything and runs all tests (under Mono and Xvfb).
set -e
cd "$(dirname "$0")/.."
gcc -shared -fPIC -o stubs/serial/modemshim.so stubs/serial/modemshim.c -ldl
dotnet build MixConfigurator.sln -nologo -v q
export LD_PRELOAD=$PWD/stubs/serial/modemshim.so
xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe tests/MixConfigurator.Tests/bin/Debug/net48/MixConfigurator.Tests.dll

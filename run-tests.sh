#!/bin/bash
# Builds every part, then runs all tests under Xvfb with Mono.
# The device stand-in's ioctl library is preloaded, so the tests can open its pseudo-terminal.
set -e
cd "$(dirname "$0")"
dotnet build TPCaps.sln -nologo -v q -clp:ErrorsOnly
make -s -C stubs/device
export MONO_IOMAP=all
cd tests/bin/Debug/net48
LD_PRELOAD="$PWD/../../../../stubs/device/libptyioctl.so" xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe Tests.dll -parallel none "$@"

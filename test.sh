#!/usr/bin/env bash
# Builds the game, the stand-ins and the tests, then runs the tests under Mono (Xvfb where no DISPLAY is set).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/fenvivik.Tests.csproj -nologo -v q -clp:ErrorsOnly
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
export MONO_IOMAP=all
if [ -z "${DISPLAY:-}" ]; then
  exec xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" tests/bin/Debug/net48/fenvivik.Tests.dll -parallel none "$@"
fi
exec mono "$runner" tests/bin/Debug/net48/fenvivik.Tests.dll -parallel none "$@"

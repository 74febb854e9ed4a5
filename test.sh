#!/usr/bin/env bash
# Builds the game, the stand-ins and the tests, then runs the tests under Mono (Xvfb where no DISPLAY is set).
# Each test class runs in a process of its own, since the game keeps its state in static fields.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/fenvivik.Tests.csproj -nologo -v q -clp:ErrorsOnly
if [ -z "${DISPLAY:-}" ]; then
  exec xvfb-run -a -s "-screen 0 1280x1024x24" "$0" "$@"
fi
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
export MONO_IOMAP=all
if [ $# -gt 0 ]; then
  exec mono "$runner" tests/bin/Debug/net48/fenvivik.Tests.dll -parallel none "$@"
fi
status=0
# A class run that hangs (seen once: the runner spinning) is stopped after ten minutes and run once more.
for class in $(sed -n 's/^public class \([A-Za-z0-9_]*\).*/\1/p' tests/*.cs); do
  timeout 600 mono "$runner" tests/bin/Debug/net48/fenvivik.Tests.dll -parallel none -class "$class" && continue
  [ $? -eq 124 ] && timeout 600 mono "$runner" tests/bin/Debug/net48/fenvivik.Tests.dll -parallel none -class "$class" && continue
  status=1
done
exit $status

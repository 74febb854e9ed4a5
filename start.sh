#!/usr/bin/env bash
# Builds and starts the game under Mono, passing the arguments through (Xvfb where no DISPLAY is set).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build fenvivik.csproj -nologo -v q -clp:ErrorsOnly >&2
export MONO_IOMAP=all
if [ -z "${DISPLAY:-}" ]; then
  exec xvfb-run -a -s "-screen 0 1280x1024x24" mono bin/Debug/net48/fenvivik.exe "$@"
fi
exec mono bin/Debug/net48/fenvivik.exe "$@"

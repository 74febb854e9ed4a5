#!/usr/bin/env bash
# Builds and starts the game under Mono, passing the arguments through (Xvfb where no DISPLAY is set).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build fenvivik.csproj -nologo -v q -clp:ErrorsOnly >&2
export MONO_IOMAP=all
if [ -z "${DISPLAY:-}" ]; then
  # The display stays while a game of this folder runs, also one that a relaunch (update step, cleanup restart) started.
  exec xvfb-run -a -s "-screen 0 1280x1024x24" bash -c 'mono bin/Debug/net48/fenvivik.exe "$@"; status=$?
    while pgrep -f "$PWD/bin/Debug/net48/fenvivik.exe" >/dev/null; do sleep 1; done; exit $status' start "$@"
fi
exec mono bin/Debug/net48/fenvivik.exe "$@"

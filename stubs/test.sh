#!/usr/bin/env bash
# The README's test command: installs the stand-ins' npm packages, adds the hosts lines, starts the
# stand-in servers on 127.0.0.1 (unless they already run), runs the tests, then stops by their PIDs
# the servers it started.
set -uo pipefail
cd "$(dirname "$0")/.."
started=
if ! (exec 3<>/dev/tcp/127.0.0.1/10000) 2>/dev/null; then
  bash stubs/start.sh || exit 1
  started=1
fi
dotnet test SnsServices.sln
rc=$?
[ -n "$started" ] && bash stubs/stop.sh
exit $rc

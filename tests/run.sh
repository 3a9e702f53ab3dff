#!/usr/bin/env bash
# Builds the updater, the stand-ins and the tests, then runs the tests under Xvfb
# with the modem-line stand-in loaded (see README).
set -euo pipefail
cd "$(dirname "$0")/.."
gcc -shared -fPIC -o stubs/ptymodem.so stubs/ptymodem.c -ldl
dotnet build FWUpdater.sln -nologo -v q
runner=$(dotnet nuget locals global-packages -l | sed 's/^[^/]*//')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
export TMPDIR=$(mktemp -d)
trap 'rm -rf "$TMPDIR"' EXIT
xvfb-run -a -s "-screen 0 1280x800x24" env LD_PRELOAD="$PWD/stubs/ptymodem.so" \
  mono "$runner" tests/FWUpdater.Tests/bin/Debug/net48/FWUpdater.Tests.dll -noappdomain -parallel none "$@" | tee "$TMPDIR/result.txt" || true
awk '/Total: /{gsub(",", ""); for (i = 1; i <= NF; i++) { if ($i == "Total:") t = $(i + 1); if ($i == "Failed:") f = $(i + 1); if ($i == "Errors:") e = $(i + 1) } }
     END { if (t == "") exit 1; printf "tests: %d passed, %d failed\n", t - f - e, f + e; exit (f + e > 0) }' "$TMPDIR/result.txt"

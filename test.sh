#!/bin/bash
# Builds every joined part (SmartView.slnx) and runs the tests under Mono.
# Ends with the line "N passed, N failed"; exits non-zero when the build or a test fails.
cd "$(dirname "$0")"
./setup.sh || exit 1
dotnet build SmartView.slnx -nologo -v q -clp:ErrorsOnly || exit 1
log=$(mktemp)
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
xvfb=""; [ -z "$DISPLAY" ] && xvfb="xvfb-run -a"
# libptymodem.so lets Mono open the pseudo-terminal that stands in for the combo tool's serial port.
LD_PRELOAD="$PWD/bin/libptymodem.so" MONO_IOMAP=all $xvfb mono "$runner" bin/Selmetra.Tests.dll -noshadow -nologo "$@" | tee "$log"
rc=${PIPESTATUS[0]}
total=$(grep -oE 'Total: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+')
failed=$(grep -oE 'Failed: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+')
errors=$(grep -oE 'Errors: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+')
skipped=$(grep -oE 'Skipped: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+')
failed=$(( ${failed:-0} + ${errors:-0} ))
echo "$(( ${total:-0} - failed - ${skipped:-0} )) passed, $failed failed"
[ "$rc" = 0 ] && [ -n "$total" ] && [ "$failed" = 0 ]

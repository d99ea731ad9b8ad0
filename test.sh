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
# The output goes to a file, not a pipe, so that no process a test leaves behind keeps the caller's pipe open.
# A run that has not ended after 25 minutes prints its threads' stacks (SIGQUIT) and is ended.
LD_PRELOAD="$PWD/bin/libptymodem.so" MONO_IOMAP=all $xvfb timeout -s QUIT -k 30 1500 mono "$runner" bin/Selmetra.Tests.dll -noshadow -nologo "$@" > "$log" 2>&1
rc=$?
cat "$log"
if [ "$rc" = 124 ] || [ "$rc" = 137 ]; then
    echo "The test run did not end; where its threads stood:"
    sed -n '/Full thread dump/,$p' "$log" | grep -E '^"|at Selmetra' | tail -80
fi
total=$(grep -oE 'Total: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+')
failed=$(grep -oE 'Failed: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+')
errors=$(grep -oE 'Errors: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+')
skipped=$(grep -oE 'Skipped: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+')
failed=$(( ${failed:-0} + ${errors:-0} ))
echo "$(( ${total:-0} - failed - ${skipped:-0} )) passed, $failed failed"
[ "$rc" = 0 ] && [ -n "$total" ] && [ "$failed" = 0 ]

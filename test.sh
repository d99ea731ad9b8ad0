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
# -verbose names each test as it ends, so the results are known once the runner says "Finished"; it then unloads
# the tests' application domain, which under Mono can wait for ever on a thread held in native code: the run gets a
# minute for that and is then ended. A run not ended after 25 minutes prints its threads' stacks (SIGQUIT) and ends.
LD_PRELOAD="$PWD/bin/libptymodem.so" MONO_IOMAP=all $xvfb timeout -s QUIT -k 30 1500 mono "$runner" bin/Selmetra.Tests.dll -noshadow -nologo -verbose "$@" > "$log" 2>&1 &
run=$!
finished=""
while kill -0 "$run" 2>/dev/null; do
    if [ -z "$finished" ]; then
        grep -q '^  Finished: ' "$log" && finished=$SECONDS
    elif [ $((SECONDS - finished)) -gt 60 ]; then
        pkill -KILL -f "mono $runner"
    fi
    sleep 2
done
wait "$run"
rc=$?
grep -vE ' \[(STARTING|FINISHED)\]( Time: .*)?$' "$log"
if [ -z "$finished" ] && { [ "$rc" = 124 ] || [ "$rc" = 137 ]; }; then
    echo "The test run did not end; where its threads stood:"
    sed -n '/Full thread dump/,$p' "$log" | grep -E '^"|at Selmetra' | tail -80
fi
total=$(grep -oE 'Total: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+')
failed=$(grep -oE 'Failed: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+')
errors=$(grep -oE 'Errors: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+')
skipped=$(grep -oE 'Skipped: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+')
if [ -z "$total" ] && [ -n "$finished" ]; then
    # ended after the tests finished, before the summary: count the tests' own lines
    total=$(grep -cE ' \[FINISHED\] Time: ' "$log")
    failed=$(grep -cE ' \[FAIL\]$' "$log")
    skipped=$(grep -cE ' \[SKIP\]$' "$log")
    echo "The runner did not end after the tests finished; it was ended."
fi
failed=$(( ${failed:-0} + ${errors:-0} ))
echo "$(( ${total:-0} - failed - ${skipped:-0} )) passed, $failed failed"
{ [ "$rc" = 0 ] || [ -n "$finished" ]; } && [ -n "$total" ] && [ "$total" -gt 0 ] && [ "$failed" = 0 ]

#!/usr/bin/env bash
# Builds the program, the Windows stand-in (stubs/) and the tests, then runs all tests under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj -c Release
out=$(mktemp -d)
set +e
MONO_EVENTLOG_TYPE=local:$out/eventlog xvfb-run -a -s "-screen 0 1280x1024x24" \
  mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe \
  tests/bin/Release/net48/Tests.exe -noshadow -parallel none | tee $out/log
rc=${PIPESTATUS[0]}
set -e
line=$(grep -E 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+' $out/log | tail -1)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$line"); failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$line")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$line"); skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$line")
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
exit $rc

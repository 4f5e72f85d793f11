#!/usr/bin/env bash
# Builds the tests (and through their references the plug-in and the stand-ins), and runs the tests under mono (Windows Forms under Xvfb).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj -nologo -v q
runner=$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48)/xunit.console.exe
set +e
xvfb-run -a mono "$runner" tests/bin/Debug/net48/Tests.dll -noappdomain -parallel none | tee /tmp/xunit.out
rc=${PIPESTATUS[0]}
set -e
total=$(grep -oE 'Total: [0-9]+' /tmp/xunit.out | tail -1 | grep -oE '[0-9]+' || echo 0)
failed=$(grep -oE 'Failed: [0-9]+' /tmp/xunit.out | tail -1 | grep -oE '[0-9]+' || echo 0)
echo "$((total - failed)) passed, $failed failed"
[ "$rc" -eq 0 ] && [ "$total" -gt 0 ]

#!/bin/sh
# Builds BackEnd.sln in Release and runs every test under Mono (in Xvfb).
cd "$(dirname "$0")" || exit 1
dotnet build BackEnd.sln -c Release -nologo -v quiet || { echo "build failed"; echo "0 passed, 1 failed"; exit 1; }
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
out=$(mktemp -d)
# the program keeps its settings in the user's home: the tests get a home of their own
HOME="$out" xvfb-run -a mono "$runner" tests/BackEnd.Tests/bin/Release/net48/BackEnd.Tests.dll -noshadow -xml "$out/results.xml"
status=$?
passed=$(grep -o 'passed="[0-9]*"' "$out/results.xml" 2>/dev/null | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' "$out/results.xml" 2>/dev/null | head -1 | tr -dc 0-9)
rm -rf "$out"
echo "${passed:-0} passed, ${failed:-1} failed"
[ "$status" -eq 0 ] && [ "${failed:-1}" -eq 0 ]

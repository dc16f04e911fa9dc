#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono with the xunit console runner.
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v mono >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel
fi

dotnet build VBScriptEnvironment.sln
runner=$(dotnet msbuild tests/VBScriptEnvironment.Tests -getProperty:XunitConsole48Path | tr '\\' /)

status=0
mono "$runner" tests/VBScriptEnvironment.Tests/bin/Debug/net48/VBScriptEnvironment.Tests.dll -appdomains denied \
    | tee /tmp/vbscript-tests.log || status=$?
summary=$(grep -E 'Total: [0-9]+' /tmp/vbscript-tests.log | tail -n 1)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$summary")
failed=$(sed -E 's/.*Errors: ([0-9]+), Failed: ([0-9]+).*/\1 + \2/' <<<"$summary")
failed=$((failed))
echo "$((total - failed)) passed, $failed failed"
[ "$status" -eq 0 ] && [ "$failed" -eq 0 ] && [ "$total" -gt 0 ]

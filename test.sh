#!/usr/bin/env bash
# Builds Mitero.sln in Release and runs the tests under Mono; exits non-zero on any failure.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Mitero.sln -c Release -nologo -v minimal
# Hosts entry, certificate and trust for the token endpoint stand-in (TokenExchangerTests).
bash stubs/VdaTokenEndpoint/start.sh --setup-only
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
xvfb=""
if command -v xvfb-run >/dev/null 2>&1; then xvfb="xvfb-run -a"; fi
$xvfb mono "$runner" tests/Mitero.Tests/bin/Release/net48/Mitero.Tests.dll -noshadow -parallel none

#!/usr/bin/env bash
# Builds every project (and the native Windows DLL stand-in) and runs all the tests under Mono and Xvfb.
# Usage: bash build.sh            (prints "N passed, N failed" and exits non-zero when a test fails)
set -uo pipefail
cd "$(dirname "$0")"
top=$(pwd)

if [ -f stubs/native/build.sh ]; then
	bash stubs/native/build.sh || exit 1
fi

dotnet build DWTO.sln -nologo -v:q || exit 1

runner=$(find "$(dotnet nuget locals global-packages -l | sed 's/^[^:]*: *//')" -path '*xunit.runner.console/2.9.3/tools/net48/xunit.console.exe' | head -n 1)
mkdir -p out
rm -f out/tests.xml
export MONO_IOMAP=all
# The tests get a registry of their own (Mono keeps HKCU under $HOME, HKLM under MONO_REGISTRY_PATH).
reg=$(mktemp -d)
HOME="$reg" MONO_REGISTRY_PATH="$reg/machine" timeout 2400 xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" bin/DWTO.Tests/DWTO.Tests.dll -noshadow -parallel none -appdomains denied -xml out/tests.xml
rc=$?
rm -rf "$reg"

if [ -f out/tests.xml ]; then
	passed=$(grep -o '<assembly [^>]*' out/tests.xml | grep -o ' passed="[0-9]*"' | grep -o '[0-9]*' | awk '{s+=$1} END {print s+0}')
	failed=$(grep -o '<assembly [^>]*' out/tests.xml | grep -o ' failed="[0-9]*"' | grep -o '[0-9]*' | awk '{s+=$1} END {print s+0}')
else
	passed=0; failed=1
fi
echo "$passed passed, $failed failed"
[ "$rc" -eq 0 ] && [ "$failed" -eq 0 ] && [ "$passed" -gt 0 ]

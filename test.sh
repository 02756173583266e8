#!/usr/bin/env bash
# Starts the SQL Server stand-in with an empty database, builds the library, Core, the stand-in, the example
# and the tests, then runs every test under Mono.
set -euo pipefail
cd "$(dirname "$0")"
stubs/start-db.sh --fresh
dotnet build tests/Welririx.MetaData.Tests.csproj -nologo -v q
export MONO_IOMAP=all
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
set +e
mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" bin/Welririx.MetaData.Tests.dll -noshadow -xml bin/TestResults.xml
status=$?
set -e
total=$(grep -o 'total="[0-9]*"' bin/TestResults.xml | head -1 | grep -o '[0-9]*')
failed=$(grep -o 'failed="[0-9]*"' bin/TestResults.xml | head -1 | grep -o '[0-9]*')
echo "tests: $((total - failed)) passed, $failed failed"
exit $status

#!/usr/bin/env bash
# Builds everything, starts the TAO web service stand-in on localhost, then runs all the tests
# (bash run.sh test) or the example (bash run.sh example REQUEST_IDENTIFIER COMPANY_CODE...),
# and stops the stand-in.
set -euo pipefail
cd "$(dirname "$0")"
for project in tests stubs/TAOWebService example; do dotnet build -nologo -v q "$project"; done

mono stubs/TAOWebService/bin/Debug/net48/TAOWebService.exe http://localhost:8733/TAOWebService TAO= CONECTA_USER=CONECTA_PWD > stand-in.log 2>&1 &
stand_in=$!
trap 'kill $stand_in; cat stand-in.log' EXIT
for _ in $(seq 50); do grep -q listening stand-in.log && break; sleep 0.2; done

if [ "${1:-test}" = example ]; then
  shift
  mono example/bin/Debug/net48/Example.exe "$@"
else
  rm -f TestResult.xml
  mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/nunit.consolerunner/3.16.3/tools/nunit3-console.exe" --noheader \
    tests/bin/Debug/net48/Fenlalio.Communication.Library.RalroRel.Tests.dll || true
  total=$(grep -o 'total="[0-9]*"' TestResult.xml | head -1 | tr -dc 0-9)
  passed=$(grep -o 'passed="[0-9]*"' TestResult.xml | head -1 | tr -dc 0-9)
  echo "$passed passed, $((total - passed)) failed"
  [ "$total" -gt 0 ] && [ "$passed" = "$total" ]
fi

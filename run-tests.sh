#!/usr/bin/env bash
# run-tests.sh - builds the whole solution, starts the stand-ins the tests need (SQL Server stand-in,
# the web site with the registry stand-in), runs every part's NUnit tests under Mono and stops the
# stand-ins again. Prints nunit-console's totals and, last, "N passed, N failed".
set -u
cd "$(dirname "$0")"
top=$(pwd)
run=${RUN_DIR:-/tmp/zaldetor-run}
mkdir -p "$run"
rc=0

dotnet build Zaldetor.slnx -nologo -v q || { echo "build failed"; echo "0 passed, 1 failed"; exit 1; }

cleanup() {
  [ -f site/start.sh ] && bash site/start.sh stop >/dev/null 2>&1
  [ -f stubs/sqlserver/run.sh ] && bash stubs/sqlserver/run.sh stop "$run/sql" >/dev/null 2>&1
}
trap cleanup EXIT
rm -rf "$run/sql"
bash stubs/sqlserver/run.sh 1433 "$run/sql" || { echo "SQL Server stand-in did not start"; rc=1; }
bash site/start.sh 8080 || { echo "web site did not start"; rc=1; }

passed=0; failed=0
for proj in */*.csproj; do
  part=$(dirname "$proj")
  [ -d "$part/tests" ] || ls "$part"/src/*Tests.cs >/dev/null 2>&1 || continue
  name=$(sed -n 's:.*<AssemblyName>\(.*\)</AssemblyName>.*:\1:p' "$proj")
  dll=$(ls "$part"/bin/Debug/"$name".dll "$part"/bin/Debug/net48/"$name".dll "$part"/bin/Debug/net48/"$name".exe 2>/dev/null | head -1)
  [ -n "$dll" ] || { echo "$part: no assembly built"; failed=$((failed + 1)); continue; }
  echo "== $dll"
  out=$( cd "$(dirname "$dll")" && nunit-console "$(basename "$dll")" -nologo -noresult 2>&1 )
  echo "$out" | grep -vE '^\s*$' | tail -n 40
  line=$(echo "$out" | grep -E '^Tests run: ' | tail -1)
  if [ -z "$line" ]; then echo "$part: nunit-console gave no totals"; failed=$((failed + 1)); continue; fi
  n=$(echo "$line" | sed -E 's/Tests run: ([0-9]+).*/\1/')
  e=$(echo "$line" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
  f=$(echo "$line" | sed -E 's/.*Failures: ([0-9]+).*/\1/')
  i=$(echo "$line" | sed -E 's/.*Inconclusive: ([0-9]+).*/\1/')
  passed=$((passed + n - e - f - i)); failed=$((failed + e + f))
done
# The console programs: stress checks the Users rules (exit 0, no FAIL), debugCL runs.
for exe in stress/bin/Debug/net48/stress.exe debugCL/bin/Debug/net48/debugCL.exe; do
  log="$run/$(basename "$exe").log"
  if mono "$exe" > "$log" 2>&1 < /dev/null && ! grep -q FAIL "$log"; then
    echo "== $exe: ok"; passed=$((passed + 1))
  else
    echo "== $exe: FAILED"; tail -n 20 "$log"; failed=$((failed + 1))
  fi
done
echo "$passed passed, $failed failed"
[ "$failed" = 0 ] && [ "$rc" = 0 ]

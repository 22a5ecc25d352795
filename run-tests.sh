#!/usr/bin/env bash
# Builds everything (All.slnx) and runs every test project under tests/ with xunit's net48 console under Mono and Xvfb.
# `bash run-tests.sh Name...` builds and runs only tests/Name.Tests.
set -u
cd "$(dirname "$0")"
if [ $# -eq 0 ]; then
  dotnet build All.slnx -c Release -nologo -clp:ErrorsOnly || exit 1
  set -- $(ls -d tests/*.Tests | sed 's|tests/||; s|\.Tests$||')
else
  for n in "$@"; do dotnet build "tests/$n.Tests/$n.Tests.csproj" -c Release -nologo -clp:ErrorsOnly || exit 1; done
fi
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
log=$(mktemp)
for n in "$@"; do   # each test assembly in a process of its own
  xvfb-run -a mono "$runner" "tests/$n.Tests/bin/Release/net48/$n.Tests.dll" -noappdomain -parallel none | tee -a "$log"
done
# The summaries decide, not the exit codes: Mono may end a process whose tests all passed with an error of a thread
# that it aborts at exit. An assembly without a summary fails.
awk -v assemblies=$# '/Total: [0-9]+, Errors/ { gsub(",", ""); t += $3; e += $5; f += $7; s += $9; done++ }
     END { printf "%d passed, %d failed, %d skipped\n", t - e - f - s, e + f, s; exit (e + f > 0 || done < assemblies) }' "$log"
rc=$?
rm -f "$log"
exit $rc

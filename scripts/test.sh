#!/bin/bash
# パッケージを入れ、DCを起動し、ビルドしてテストする
set -e
cd "$(dirname "$0")/.."
bash scripts/install.sh
bash scripts/dc.sh
. scripts/env.sh
dotnet build tests/ADW.Tests/ADW.Tests.csproj -nologo -v q
nuget_dir=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: *//')
set +e
xvfb-run -a mono "$nuget_dir/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/ADW.Tests/bin/Debug/net48/ADW.Tests.dll -noshadow | tee /tmp/adw-test.log
rc=${PIPESTATUS[0]}
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' /tmp/adw-test.log |
    awk '{ print "tests: " ($1 - $2 - $3 - $4) " passed, " ($2 + $3) " failed, " $4 " skipped" }'
exit $rc

#!/bin/bash
# プログラムを起動する (DISPLAY が無ければ Xvfb の中で)
set -e
cd "$(dirname "$0")/.."
bash scripts/install.sh
bash scripts/dc.sh
. scripts/env.sh
dotnet build src/ADW.csproj -nologo -v q
if [ -n "$DISPLAY" ]; then
    exec mono src/bin/Debug/net48/ADW.exe
fi
exec xvfb-run -a -s "-screen 0 1280x1024x24" mono src/bin/Debug/net48/ADW.exe

#!/bin/bash
# Starts SelriVia as Visma Administration starts it: SelriVia.exe <company folder> <shared files folder>,
# on a copy of the seed company (stubs/visma/FTG1) in $RUN (default /tmp/selrivia), under Mono,
# beside the Cymevel server stand-in on https://localhost/ (its state: $RUN/cymevel-state.xml).
set -e
cd "$(dirname "$0")/.."
RUN=${RUN:-/tmp/selrivia}
dotnet build -v q -nologo src/SelriVia.csproj
dotnet build -v q -nologo stubs/CymevelServer/CymevelServer.csproj
mkdir -p "$RUN"
dotnet stubs/CymevelServer/bin/Debug/net10.0/CymevelServer.dll --state "$RUN/cymevel-state.xml" &
trap "kill $! 2>/dev/null" EXIT
# MainForm.getServerAddress: this file in the working directory chooses https://localhost/.
touch "$RUN/cymevel.localhost"
[ -f "$RUN/FTG1/company.xml" ] || { mkdir -p "$RUN/FTG1"; cp stubs/visma/FTG1/company.xml "$RUN/FTG1/"; }
if [ -z "$DISPLAY" ]; then
    Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 &
    export DISPLAY=:99
    sleep 1
fi
cd "$RUN"
LANG=sv_SE.UTF-8 MONO_IOMAP=all mono "$OLDPWD/src/bin/Debug/net48/SelriVia.exe" "$RUN/FTG1" "$RUN"

#!/bin/bash
# Starts SelriVia as Visma Administration starts it: SelriVia.exe <company folder> <shared files folder>,
# on a copy of the seed company (stubs/visma/FTG1) in $RUN (default /tmp/selrivia), under Mono.
set -e
cd "$(dirname "$0")/.."
RUN=${RUN:-/tmp/selrivia}
dotnet build -v q -nologo src/SelriVia.csproj
mkdir -p "$RUN"
[ -f "$RUN/FTG1/company.xml" ] || { mkdir -p "$RUN/FTG1"; cp stubs/visma/FTG1/company.xml "$RUN/FTG1/"; }
if [ -z "$DISPLAY" ]; then
    Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 &
    export DISPLAY=:99
    sleep 1
fi
cd "$RUN"
LANG=sv_SE.UTF-8 MONO_IOMAP=all mono "$OLDPWD/src/bin/Debug/net48/SelriVia.exe" "$RUN/FTG1" "$RUN"

#!/bin/bash
# Starts the update-server stand-in (stubs/UpdateServer) on the address that App.config names,
# then the program under Mono, in run/ (a copy of the sample install in stubs/install).
# Build first: dotnet build SWCenter_v3.sln
set -e
cd "$(dirname "$0")"
mono stubs/bin/Debug/net48/UpdateServer.exe stubs/sample 127.0.0.1 8710 &
trap "kill $!" EXIT
mkdir -p run/temp
[ -d run/Common ] || cp -r stubs/install/. run/
cd run
export MONO_IOMAP=all TEMP="$PWD/temp"
if [ -n "$DISPLAY" ]; then
    mono ../src/bin/Debug/net48/SWCenter_v3.exe
else
    xvfb-run -a mono ../src/bin/Debug/net48/SWCenter_v3.exe
fi

#!/bin/bash
# Builds both programs and the stand-ins, runs every test, and ends with "N passed, N failed".
cd "$(dirname "$0")/.." || exit 1
export MONO_IOMAP=all
dotnet build UpdateLauncher/UpdateLauncher.csproj -nologo -v q || exit 1
dotnet build CartridgeCreator/CartridgeCreator.csproj -nologo -v q || exit 1
# The send tests open one end of a pty pair as a serial port: modemlines.so answers its modem lines.
gcc -shared -fPIC -O2 -o stubs/serial/modemlines.so stubs/serial/modemlines.c -ldl || exit 1
log=$(mktemp)
xvfb-run -a -s "-screen 0 1280x1024x24" env LD_PRELOAD="$PWD/stubs/serial/modemlines.so" dotnet test tests/CartridgeCreator.Tests/CartridgeCreator.Tests.csproj -nologo 2>&1 | tee "$log"
summary=$(grep -E "(Passed|Failed)!  - Failed:" "$log" | tail -1)
rm -f "$log"
failed=$(echo "$summary" | sed -n 's/.*Failed: *\([0-9]*\),.*/\1/p')
passed=$(echo "$summary" | sed -n 's/.*Passed: *\([0-9]*\),.*/\1/p')
if [ -z "$passed" ]; then echo "0 passed, 1 failed"; exit 1; fi
echo "$passed passed, $failed failed"
[ "$failed" = "0" ]

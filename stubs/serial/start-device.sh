#!/bin/bash
# Stand-in for the cartridge programmer on the computer at the far end of the serial link: starts
# it. Usage: start-device.sh [PORT] [DIR]   (defaults /dev/ttyUSB9 and /tmp/serial-stub)
# Builds modemlines.so if needed, links one end of a socat pty pair as PORT (so the program's port
# list offers it), runs receiver.py on the other end, and prints the environment the sending
# program must be started with. DIR gets cts, image.bin (what arrived), receiver.log, socat.log.
# stop-device.sh [DIR] stops it.
here=$(cd "$(dirname "$0")" && pwd)
port=${1:-/dev/ttyUSB9}
dir=${2:-/tmp/serial-stub}
if [ ! -f "$here/modemlines.so" ] || [ "$here/modemlines.c" -nt "$here/modemlines.so" ]; then
    gcc -shared -fPIC -O2 -o "$here/modemlines.so" "$here/modemlines.c" -ldl || exit 1
fi
"$here/stop-device.sh" "$dir"
mkdir -p "$dir"
rm -f "$dir/cts" "$port"
echo "$port" > "$dir/port"
socat -d -d pty,raw,echo=0,link="$port" pty,raw,echo=0,link="$dir/device" > "$dir/socat.log" 2>&1 &
echo $! > "$dir/socat.pid"
for i in $(seq 50); do [ -e "$port" ] && [ -e "$dir/device" ] && break; sleep 0.1; done
python3 "$here/receiver.py" "$dir/device" "$dir/cts" "$dir/image.bin" > "$dir/receiver.log" 2>&1 &
echo $! > "$dir/receiver.pid"
for i in $(seq 50); do [ "$(head -c1 "$dir/cts" 2>/dev/null)" = 1 ] && break; sleep 0.1; done
if [ "$(head -c1 "$dir/cts" 2>/dev/null)" != 1 ]; then
    echo "the stand-in did not start; see $dir/socat.log and $dir/receiver.log" >&2
    exit 1
fi
echo "export LD_PRELOAD=$here/modemlines.so"
echo "export STUB_SERIAL_CTS=$dir/cts"

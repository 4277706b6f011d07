#!/bin/bash
# Stand-in for the cartridge programmer on the computer at the far end of the serial link: stops
# what start-device.sh started. Usage: stop-device.sh [DIR]   (default /tmp/serial-stub)
# The receiver prints its summary to DIR/receiver.log; image.bin and the logs are kept.
dir=${1:-/tmp/serial-stub}
for name in receiver socat; do
    if [ -f "$dir/$name.pid" ]; then
        pid=$(cat "$dir/$name.pid")
        kill "$pid" 2>/dev/null
        while kill -0 "$pid" 2>/dev/null; do sleep 0.05; done
        rm -f "$dir/$name.pid"
    fi
done
[ -f "$dir/port" ] && rm -f "$(cat "$dir/port")" "$dir/port"
rm -f "$dir/cts"
exit 0

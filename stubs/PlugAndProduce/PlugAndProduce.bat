#!/bin/sh
# Stand-in for the servers' start script: stops the running PlugAndProduce instance, whichever copy
# started it (its pid file is in the system's temp folder), and starts this copy's in the background.
# Runs one at a time.
cd "$(dirname "$0")/PlugAndProduce" || exit 1
tmp="${TMPDIR:-/tmp}"
exec 9> "$tmp/PlugAndProduce.lock"
flock 9
if [ -f "$tmp/PlugAndProduce.pid" ]; then
    pid=$(cat "$tmp/PlugAndProduce.pid")
    if grep -qa PlugAndProduce.dll "/proc/$pid/cmdline" 2>/dev/null; then
        kill "$pid" 2>/dev/null
        while [ -e "/proc/$pid" ] && ! grep -q ') Z' "/proc/$pid/stat"; do sleep 0.1; done
    fi
fi
nohup dotnet PlugAndProduce.dll > server.log 2>&1 9>&- &
echo $! > "$tmp/PlugAndProduce.pid"

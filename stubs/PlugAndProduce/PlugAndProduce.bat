#!/bin/sh
# Stand-in for the servers' start script: stops the PlugAndProduce instance that this script
# started before (by its pid file) and starts a new one in the background. Runs one at a time.
cd "$(dirname "$0")/PlugAndProduce" || exit 1
exec 9> server.lock
flock 9
if [ -f server.pid ]; then
    pid=$(cat server.pid)
    kill "$pid" 2>/dev/null
    while [ -e "/proc/$pid" ] && ! grep -q ') Z' "/proc/$pid/stat"; do sleep 0.1; done
fi
nohup dotnet PlugAndProduce.dll > server.log 2>&1 9>&- &
echo $! > server.pid

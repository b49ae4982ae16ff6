#!/usr/bin/env bash
# Starts the mobile-print stand-in (stubs/mobileprint/server.py) on 127.0.0.1:8765 with the
# accounts MobilePrintTests signs in with; a stand-in left running by an earlier run is replaced.
set -euo pipefail
cd "$(dirname "$0")/.."
pidfile=/tmp/mobileprint-standin.pid
if [ -f $pidfile ] && grep -qs mobileprint/server.py /proc/"$(cat $pidfile)"/cmdline; then
    kill "$(cat $pidfile)"; sleep 0.5
fi
python3 stubs/mobileprint/server.py serve --port 8765 \
    --account 'agent@print.example:user=agent,password=agent-pass' \
    --account 'library@print.example:company=acme;user=lib,password=lib-pass' \
    > /tmp/mobileprint-standin.log 2>&1 &
echo $! > $pidfile
for _ in $(seq 50); do
    (exec 3<>/dev/tcp/127.0.0.1/8765) 2>/dev/null && exit 0
    sleep 0.1
done
echo "mobile-print stand-in did not start" >&2; exit 1

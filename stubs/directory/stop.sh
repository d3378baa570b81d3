#!/bin/sh
# Stand-in for Active Directory: stops the slapd that start.sh started.
# Usage: stop.sh [STATE_DIR]   (STATE_DIR defaults to the newest /tmp/ssis-ldap-directory-*)
STATE="${1:-$(ls -dt /tmp/ssis-ldap-directory-* 2>/dev/null | head -n 1)}"
[ -n "$STATE" ] && [ -f "$STATE/slapd.pid" ] || { echo "no running directory found" >&2; exit 1; }
PID="$(cat "$STATE/slapd.pid")"
kill "$PID" 2>/dev/null
i=0
while kill -0 "$PID" 2>/dev/null; do
    i=$((i + 1))
    [ "$i" -lt 100 ] || { kill -9 "$PID" 2>/dev/null; break; }
    sleep 0.1
done
rm -f "$STATE/slapd.pid"
echo "stopped $PID"

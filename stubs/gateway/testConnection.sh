#!/usr/bin/env bash
# Stands in for the gateway device: testConnection.sh TIMEOUT tries, within TIMEOUT seconds each,
# the web address and then the TCP ports of testConnection.conf; prints OK, NO_WEB or NO_PORTS.
. "$(dirname "$0")/common.sh"
[[ ${1-} =~ ^[0-9]+$ ]] && [ "$#" -eq 1 ] || fail "takes a timeout in seconds, not: $*"
. ./testConnection.conf
curl -s -o /dev/null -m "$1" "$WEB_ADDRESS" || { echo NO_WEB; exit 0; }
for port in $PORTS; do
    timeout "$1" bash -c "exec 3<>/dev/tcp/${port%:*}/${port##*:}" 2>/dev/null || { echo NO_PORTS; exit 0; }
done
echo OK

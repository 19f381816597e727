#!/usr/bin/env bash
# Stands in for the gateway device: gatewayReboot.sh DELAY returns at once; DELAY seconds later
# it stops the SSH server, and starts it again 12 seconds after that.
. "$(dirname "$0")/common.sh"
[[ ${1-} =~ ^[0-9]+$ ]] && [ "$#" -eq 1 ] || fail "takes a delay in seconds, not: $*"
setsid bash -c "sleep $1; kill \$(cat /run/sshd.pid); sleep 12; /usr/sbin/sshd" </dev/null >/dev/null 2>&1 &

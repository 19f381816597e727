#!/usr/bin/env bash
# Stands in for the gateway device: setProxy.sh [[USER:PASSWORD@]HOST:PORT [NOPROXY,NOPROXY,...]]
. "$(dirname "$0")/common.sh"
if [ "$#" -eq 0 ]; then
    keep PROXY none
    keep NO_PROXY none
elif [ "$#" -le 2 ] && [[ $1 =~ ^([^:@]+:[^:@]+@)?[^:@]+:[0-9]+$ ]] && [[ ${2-} =~ ^[^\ ]*$ ]]; then
    keep PROXY "$1"
    keep NO_PROXY "${2:-none}"
else
    fail "takes [USER:PASSWORD@]HOST:PORT [NOPROXY,NOPROXY,...], not: $*"
fi

#!/usr/bin/env bash
# Stands in for the gateway device: setNetwork.sh DHCP | ADDRESS/CIDR [DEFAULT_GATEWAY]
. "$(dirname "$0")/common.sh"
if [ "$*" = DHCP ]; then
    keep IP_ADDRESS DHCP
    keep DEFAULT_GATEWAY none
elif [ "$#" -le 2 ] && [[ ${1-} =~ ^$IP/([0-9]|[12][0-9]|3[0-2])$ ]] && [[ ${2-none} =~ ^($IP|none)$ ]]; then
    keep IP_ADDRESS "$1"
    keep DEFAULT_GATEWAY "${2-none}"
else
    fail "takes DHCP or ADDRESS/CIDR [DEFAULT_GATEWAY], not: $*"
fi

#!/usr/bin/env bash
# Stands in for the gateway device: setDnsIp.sh [ADDRESS,ADDRESS,...]
. "$(dirname "$0")/common.sh"
if [ -z "$*" ]; then
    keep DNS_IP none
elif [ "$#" -eq 1 ] && [[ $1 =~ ^$IP(,$IP)*$ ]]; then
    keep DNS_IP "${1//,/ }"
else
    fail "takes DNS server addresses separated by commas, not: $*"
fi

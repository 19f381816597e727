#!/usr/bin/env bash
# Stands in for the gateway device: setDnsSuffix.sh [SUFFIX,SUFFIX,...]
. "$(dirname "$0")/common.sh"
if [ -z "$*" ]; then
    keep DNS_SUFFIX none
elif [ "$#" -eq 1 ] && [[ $1 =~ ^[A-Za-z0-9.-]+(,[A-Za-z0-9.-]+)*$ ]]; then
    keep DNS_SUFFIX "${1//,/ }"
else
    fail "takes DNS suffixes separated by commas, not: $*"
fi

#!/usr/bin/env bash
# Stands in for the gateway device: prints the network settings it keeps; a new one is on DHCP.
. "$(dirname "$0")/common.sh"
echo "IP_ADDRESS=$(cat state/IP_ADDRESS 2>/dev/null || echo DHCP)"
show DEFAULT_GATEWAY DNS_IP DNS_SUFFIX

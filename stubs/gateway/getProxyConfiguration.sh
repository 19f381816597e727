#!/usr/bin/env bash
# Stands in for the gateway device: prints the proxy settings it keeps; a new one has none.
. "$(dirname "$0")/common.sh"
show PROXY NO_PROXY

# Stands in for the gateway device: what its scripts share. What they are given is kept in files
# under state/ beside them and printed back; nothing is applied to a network interface.
cd "$(dirname "$0")" && mkdir -p state
IP='((25[0-5]|2[0-4][0-9]|1?[0-9]?[0-9])\.){3}(25[0-5]|2[0-4][0-9]|1?[0-9]?[0-9])'
fail() { echo "$(basename "$0"): $*" >&2; exit 1; }
keep() { echo "$2" > "state/$1"; }
show() { for key in "$@"; do echo "$key=$(cat "state/$key" 2>/dev/null || echo none)"; done; }

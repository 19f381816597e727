#!/usr/bin/env bash
# Starts the stand-ins that the tests and the example run against, all on this machine: the
# gateway stand-in (Debian's OpenSSH server on 127.0.0.1:22, the login "gateway" with sudo and
# the scripts of stubs/gateway in its home) and Debian's redis-server on localhost. Installs what
# is missing, and leaves alone what already runs.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)

missing=()
[ -x /usr/sbin/sshd ] || missing+=(openssh-server)
command -v sudo >/dev/null || missing+=(sudo)
command -v redis-server >/dev/null || missing+=(redis-server)
command -v curl >/dev/null || missing+=(curl)
if [ ${#missing[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
fi

# The gateway's login, its sudo without a password, and its scripts.
id gateway >/dev/null 2>&1 || useradd -m -s /bin/bash gateway
echo gateway:gateway | chpasswd
echo 'gateway ALL=(ALL) NOPASSWD: ALL' > /etc/sudoers.d/gateway
cp "$here"/gateway/* /home/gateway/
chmod 755 /home/gateway/*.sh

# The gateway's SSH server, on loopback only.
printf 'ListenAddress 127.0.0.1\nPasswordAuthentication yes\n' > /etc/ssh/sshd_config.d/gateway.conf
mkdir -p /run/sshd
ssh-keygen -A >/dev/null
(exec 3<>/dev/tcp/127.0.0.1/22) 2>/dev/null || /usr/sbin/sshd

redis-cli ping >/dev/null 2>&1 || redis-server --daemonize yes --bind 127.0.0.1 --save '' >/dev/null
until redis-cli ping >/dev/null 2>&1; do sleep 0.2; done

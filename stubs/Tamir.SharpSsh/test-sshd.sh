#!/bin/bash
# Test SSH server for the Tamir.SharpSsh stand-in: Debian's openssh-server on port 22 of loopback
# addresses only (127.0.0.1 and any 127.x.y.z given as arguments, e.g. device addresses), with a user
# "montana" / password "montana" whose home is /home/montana. Run as root; safe to run again: it
# restarts its own sshd (pid file /run/draberia-sshd.pid) with the addresses given.
set -e
export DEBIAN_FRONTEND=noninteractive
[ -x /usr/sbin/sshd ] || apt-get install -y -qq openssh-server >/dev/null
DIR=/tmp/draberia-sshd
mkdir -p "$DIR" /run/sshd
[ -f "$DIR/host_ed25519" ] || ssh-keygen -q -t ed25519 -N '' -f "$DIR/host_ed25519"
id montana >/dev/null 2>&1 || useradd -m -d /home/montana -s /bin/bash montana
echo 'montana:montana' | chpasswd
{
    for a in 127.0.0.1 "$@"; do echo "ListenAddress $a:22"; done
    cat <<EOF
HostKey $DIR/host_ed25519
PidFile /run/draberia-sshd.pid
PasswordAuthentication yes
KbdInteractiveAuthentication no
UsePAM no
AllowUsers montana
EOF
} > "$DIR/sshd_config"
if [ -f /run/draberia-sshd.pid ]; then
    kill "$(cat /run/draberia-sshd.pid)" 2>/dev/null || true
    sleep 0.5
fi
/usr/sbin/sshd -f "$DIR/sshd_config"

#!/usr/bin/env bash
# Test stand-in for a terminal's SSH service: Debian's OpenSSH server on 127.0.0.1:1212 with the
# account and algorithms the SSH shell uses (admin, diffie-hellman-group14-sha1, ssh-rsa).
# The SSH shell tests (tests/SshShell) connect to it. Needs root (installs the package, adds the user).
set -euo pipefail
port=1212
user=admin
password=${SSH_TEST_PASSWORD:-brireria-ssh-test}
dir=/tmp/brireria-sshd
if [ ! -x /usr/sbin/sshd ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq openssh-server >/dev/null
fi
id "$user" >/dev/null 2>&1 || useradd -m "$user"
usermod -s /bin/bash "$user" 2>/dev/null
echo "$user:$password" | chpasswd
home=$(getent passwd "$user" | cut -d: -f6)
# A terminal-like prompt: user@host:path$
printf '%s\n' "PS1='\\u@terminal:\\w\\$ '" > "$home/.bashrc"
printf '%s\n' '. ~/.bashrc' > "$home/.profile"
mkdir -p "$dir" /run/sshd
[ -f "$dir/host_rsa" ] || ssh-keygen -q -t rsa -b 2048 -N '' -f "$dir/host_rsa"
cat > "$dir/sshd_config" <<EOT
Port $port
ListenAddress 127.0.0.1
HostKey $dir/host_rsa
PidFile $dir/sshd.pid
AllowUsers $user
PasswordAuthentication yes
KbdInteractiveAuthentication no
UsePAM no
StrictModes no
KexAlgorithms +diffie-hellman-group14-sha1
HostKeyAlgorithms +ssh-rsa
PubkeyAcceptedAlgorithms +ssh-rsa
EOT
if [ -f "$dir/sshd.pid" ] && kill -0 "$(cat "$dir/sshd.pid")" 2>/dev/null; then
  exit 0
fi
/usr/sbin/sshd -f "$dir/sshd_config"
for _ in $(seq 50); do
  (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && exit 0
  sleep 0.1
done
echo "sshd did not start on 127.0.0.1:$port" >&2
exit 1

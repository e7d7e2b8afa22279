#!/usr/bin/env bash
# Stand-in Proxmox VE host for the RalraVel agent (stubs/pve): sets the host up and starts it in
# the background, as root: the HTTPS API (pveapi.py) on 127.0.0.1:<api_port>, Debian's OpenSSH
# sshd on 127.0.0.1:<ssh_port> (password login, sftp), and the stand-in Proxmox commands
# (commands/qm, zfs, lvs, pvesm, blockdev) in /usr/local/bin. API and SSH share one user/password.
# Idempotent: a running instance is stopped and the host state reset on every start.
#   stubs/pve/start.sh [api_port [ssh_port]]        (defaults 8006 and 2222)
# Writes host, ports, user and password to /tmp/pvestub.env (KEY=VALUE lines).
set -euo pipefail
HERE="$(cd "$(dirname "$0")" && pwd)"
API_PORT="${1:-8006}"
SSH_PORT="${2:-2222}"
PVE_USER=pvetest
PVE_PASSWORD="${PVESTUB_PASSWORD:-pvestub-Pa55}"
ENV_FILE=/tmp/pvestub.env
ETC=/etc/pvestub LIB=/usr/local/lib/pvestub RUN=/run/pvestub ROOT=/srv/pvestub

[ "$(id -u)" = 0 ] || { echo "start.sh: run as root" >&2; exit 1; }

need=()
[ -x /usr/sbin/sshd ] || need+=(openssh-server)
command -v openssl >/dev/null || need+=(openssl)
[ -x /usr/bin/python3 ] || need+=(python3)
if [ ${#need[@]} -gt 0 ]; then
  export DEBIAN_FRONTEND=noninteractive
  # another apt may hold the locks: wait for them
  for _ in $(seq 60); do apt-get -o DPkg::Lock::Timeout=600 update -qq && break; sleep 5; done
  apt-get -o DPkg::Lock::Timeout=600 install -y -qq "${need[@]}"
fi

"$HERE/stop.sh" >/dev/null

id "$PVE_USER" >/dev/null 2>&1 || useradd -m -s /bin/bash "$PVE_USER"
echo "$PVE_USER:$PVE_PASSWORD" | chpasswd
install -d -m 700 "$ETC"
install -d -m 755 "$LIB" "$RUN" /run/sshd
install -d -m 755 -o "$PVE_USER" -g "$PVE_USER" "$ROOT"
[ -s "$ETC/pve-ssl.pem" ] || openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=pve" \
  -addext "subjectAltName=IP:127.0.0.1,DNS:localhost" -keyout "$ETC/pve-ssl.key" -out "$ETC/pve-ssl.pem" 2>/dev/null
for t in ed25519 rsa; do
  [ -s "$ETC/ssh_host_${t}_key" ] || ssh-keygen -q -t "$t" -N '' -f "$ETC/ssh_host_${t}_key"
done
install -m 644 "$HERE/pvestate.py" "$HERE/pveapi.py" "$LIB/"
for c in qm zfs lvs pvesm blockdev; do install -m 755 "$HERE/commands/$c" "/usr/local/bin/$c"; done

cat > "$ETC/sshd_config" <<EOF
# sshd of the stand-in Proxmox VE host (stubs/pve/start.sh)
Port $SSH_PORT
ListenAddress 127.0.0.1
HostKey $ETC/ssh_host_ed25519_key
HostKey $ETC/ssh_host_rsa_key
PidFile $RUN/sshd.pid
AllowUsers $PVE_USER
PasswordAuthentication yes
KbdInteractiveAuthentication no
UsePAM no
PrintMotd no
MaxStartups 100:30:200
MaxSessions 50
Subsystem sftp /usr/lib/openssh/sftp-server
EOF
/usr/sbin/sshd -t -f "$ETC/sshd_config"
/usr/sbin/sshd -f "$ETC/sshd_config" -E "$RUN/sshd.log"

PVESTUB_PASSWORD="$PVE_PASSWORD" setsid /usr/bin/python3 "$LIB/pveapi.py" --port "$API_PORT" --user "$PVE_USER" \
  --cert "$ETC/pve-ssl.pem" --key "$ETC/pve-ssl.key" --pidfile "$RUN/api.pid" --run-as "$PVE_USER" \
  >"$RUN/api.log" 2>&1 </dev/null &

# ready when the API answers an unauthenticated call with 401
ready=
for _ in $(seq 150); do
  if /usr/bin/python3 - "$API_PORT" <<'EOF'
import ssl, sys, urllib.request as u
try:
    u.urlopen(f"https://127.0.0.1:{sys.argv[1]}/api2/json/version", context=ssl._create_unverified_context(), timeout=2)
except u.HTTPError as e:
    sys.exit(e.code != 401)
except OSError:
    sys.exit(1)
EOF
  then ready=1; break; fi
  sleep 0.2
done
[ -n "$ready" ] || { echo "start.sh: the API did not start, see $RUN/api.log" >&2; cat "$RUN/api.log" >&2; exit 1; }

cat > "$ENV_FILE" <<EOF
PVESTUB_HOST=127.0.0.1
PVESTUB_API_PORT=$API_PORT
PVESTUB_SSH_PORT=$SSH_PORT
PVESTUB_USER=$PVE_USER
PVESTUB_PASSWORD=$PVE_PASSWORD
PVESTUB_NODE=pve
PVESTUB_ROOT=$ROOT
EOF
chmod 644 "$ENV_FILE"
echo "stand-in Proxmox VE host: API https://127.0.0.1:$API_PORT/api2/json/  SSH 127.0.0.1:$SSH_PORT  user $PVE_USER  password $PVE_PASSWORD  (node pve; $ENV_FILE)"

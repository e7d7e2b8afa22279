#!/usr/bin/env bash
# Stops the stand-in Proxmox VE host started by stubs/pve/start.sh (its API and its sshd, by the
# process ids they recorded) and removes the stand-in Proxmox commands from /usr/local/bin.
set -u
RUN=/run/pvestub
for name in api sshd; do
  pidfile="$RUN/$name.pid"
  [ -s "$pidfile" ] || continue
  pid="$(cat "$pidfile")"
  if grep -qa -e pvestub/pveapi.py -e pvestub/sshd_config "/proc/$pid/cmdline" 2>/dev/null; then
    kill "$pid"
    for _ in $(seq 50); do [ -d "/proc/$pid" ] || break; sleep 0.1; done
    [ -d "/proc/$pid" ] && kill -9 "$pid"
  fi
  rm -f "$pidfile"
done
for c in qm zfs lvs pvesm blockdev; do
  grep -qs "stubs/pve" "/usr/local/bin/$c" && rm -f "/usr/local/bin/$c"
done
echo "stand-in Proxmox VE host stopped"
exit 0

#!/usr/bin/env bash
# The project's FTP test lab, as root: `bash tests/lab.sh up|down`, safe to run twice.
# Two network namespaces joined by a veth pair: satin-gw (198.51.100.1, runs ProFTPD on port 21)
# and satin-client (198.51.100.2, default route via the gateway). In the client namespace
# google.com and ftp.lab.test name the gateway, so the program's diagnostics never leave the lab.
# FTP user: satin / satinpass, whose home is $LAB/root.
set -eu
GW=satin-gw; CLIENT=satin-client; LAB=/tmp/satin-lab

down() {
  [ -f "$LAB/proftpd.pid" ] && kill "$(cat "$LAB/proftpd.pid")" 2>/dev/null || true
  ip netns del "$CLIENT" 2>/dev/null || true
  ip netns del "$GW" 2>/dev/null || true
  rm -rf "$LAB" "/etc/netns/$CLIENT"
}

up() {
  if ! command -v proftpd >/dev/null || ! command -v ftpasswd >/dev/null || ! command -v ip >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y proftpd-core iproute2
  fi
  down
  ip netns add "$GW"
  ip netns add "$CLIENT"
  ip link add satin-gw0 type veth peer name satin-cl0
  ip link set satin-gw0 netns "$GW"
  ip link set satin-cl0 netns "$CLIENT"
  ip -n "$GW" addr add 198.51.100.1/24 dev satin-gw0
  ip -n "$CLIENT" addr add 198.51.100.2/24 dev satin-cl0
  for ns in "$GW" "$CLIENT"; do ip -n "$ns" link set lo up; done
  ip -n "$GW" link set satin-gw0 up
  ip -n "$CLIENT" link set satin-cl0 up
  ip -n "$CLIENT" route add default via 198.51.100.1

  mkdir -p "/etc/netns/$CLIENT"
  printf '127.0.0.1 localhost\n198.51.100.1 google.com ftp.lab.test\n' > "/etc/netns/$CLIENT/hosts"
  printf 'options timeout:1 attempts:1\n' > "/etc/netns/$CLIENT/resolv.conf"

  mkdir -p "$LAB/root"
  chown nobody:nogroup "$LAB/root"
  echo satinpass | ftpasswd --passwd --file "$LAB/ftpd.passwd" --name satin --uid 65534 --gid 65534 \
    --home "$LAB/root" --shell /bin/false --stdin >/dev/null
  chmod 600 "$LAB/ftpd.passwd"
  cat > "$LAB/proftpd.conf" <<CONF
ServerType standalone
DefaultAddress 198.51.100.1
Port 21
User nobody
Group nogroup
UseIPv6 off
AuthUserFile $LAB/ftpd.passwd
AuthOrder mod_auth_file.c
RequireValidShell off
DefaultRoot ~
PidFile $LAB/proftpd.pid
ScoreboardFile $LAB/proftpd.scoreboard
SystemLog $LAB/proftpd.log
DelayTable none
WtmpLog off
<Directory />
  AllowOverwrite on
</Directory>
CONF
  ip netns exec "$GW" proftpd -n -c "$LAB/proftpd.conf" >/dev/null 2>&1 &
  for _ in $(seq 50); do ip netns exec "$CLIENT" bash -c 'echo >/dev/tcp/198.51.100.1/21' 2>/dev/null && return 0; sleep 0.2; done
  echo "lab: ProFTPD did not start; see $LAB/proftpd.log" >&2; return 1
}

case "${1:-}" in
  up) up ;;
  down) down ;;
  *) echo "usage: bash tests/lab.sh up|down" >&2; exit 2 ;;
esac

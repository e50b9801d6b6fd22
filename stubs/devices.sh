#!/usr/bin/env bash
# Stand-ins for the devices ModelCheckUtility finds (not rebuilt), on this machine's loopback:
# a NETGEAR router (its settings page stubs/router/currentsetting.htm over HTTP on 127.0.0.1:80, and
# its ReadySHARE disk shares from Debian's smbd on 127.0.0.1:445 with stubs/router/smb.conf) and a
# ReadyNAS (stubs/readynas.py: SSDP on 127.0.0.1:1900/udp, its description on 127.0.0.1:8200).
# Usage: stubs/devices.sh CMD... starts them, runs CMD with SSDP_SEARCH_ADDRESS=127.0.0.1:1900,
# stops them, and exits with CMD's status.
here=$(cd "$(dirname "$0")" && pwd)
state=$(mktemp -d)
mkdir "$state/USB_Storage" "$state/T_Drive"
sed "s|@STATE@|$state|g" "$here/router/smb.conf" > "$state/smb.conf"
python3 -m http.server 80 --bind 127.0.0.1 --directory "$here/router" >/dev/null 2>&1 &
pids=$!
smbd --foreground --configfile="$state/smb.conf" >/dev/null 2>&1 &
pids="$pids $!"
python3 "$here/readynas.py" &
pids="$pids $!"
# smbd starts samba-dcerpcd and its helpers on its own: they go with the copy of smb.conf they name
trap 'kill $pids 2>/dev/null; pkill -f "$state/smb.conf"; wait; rm -rf "$state"' EXIT
for port in 80 445 8200; do
  for try in $(seq 50); do
    (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
    sleep 0.2
  done
done
SSDP_SEARCH_ADDRESS=127.0.0.1:1900 "$@"

#!/usr/bin/env bash
# Runs the real AtmelLoader against the stand-in Atmel bootloader (stubs/AtmelBootloader) over a
# socat pty pair. The loader runs in a private mount namespace where /sys/class/tty lists only
# ttyFAKE0 and /dev holds ttyFAKE0 (the pty) beside a few basic nodes, so SerialPort.GetPortNames()
# lists it and no real port of the machine is seen or opened. Needs root, socat and unshare.
# usage: stubs/atmel-flash.sh [-o OUTFILE] [--refuse-first|--refuse-always|--silent] -b BAUD FILE
# The loader gets `-p /dev/ttyFAKE0` plus the other arguments; the records the device accepted are
# left in OUTFILE (default ./atmel-received.bin). ATMEL_LOADER / ATMEL_BOOTLOADER name built dlls
# to use instead of building the two projects.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
name=ttyFAKE0
out=atmel-received.bin
device_args=()
loader_args=()
while [ $# -gt 0 ]; do
  case "$1" in
    -o) out=$2; shift 2 ;;
    --refuse-first|--refuse-always|--silent) device_args+=("$1"); shift ;;
    *) loader_args+=("$1"); shift ;;
  esac
done

if [ -z "${ATMEL_LOADER:-}" ] || [ -z "${ATMEL_BOOTLOADER:-}" ]; then
  dotnet build "$root/001_AtmelLoader/AtmelLoader.csproj" -v q --nologo >/dev/null
  dotnet build "$root/stubs/AtmelBootloader/AtmelBootloader.csproj" -v q --nologo >/dev/null
fi
loader=${ATMEL_LOADER:-$root/001_AtmelLoader/bin/Debug/net10.0/AtmelLoader.dll}
device=${ATMEL_BOOTLOADER:-$root/stubs/AtmelBootloader/bin/Debug/net10.0/AtmelBootloader.dll}

tmp=$(mktemp -d)
socat_pid= device_pid=
cleanup() {
  if [ -n "$device_pid" ]; then kill "$device_pid" 2>/dev/null || true; wait "$device_pid" 2>/dev/null || true; fi
  if [ -n "$socat_pid" ]; then kill "$socat_pid" 2>/dev/null || true; wait "$socat_pid" 2>/dev/null || true; fi
  rm -f "$tmp/device-end" "$tmp/loader-end"
  rmdir "$tmp/realdev" "$tmp" 2>/dev/null || true
}
trap cleanup EXIT

socat pty,raw,echo=0,link="$tmp/device-end" pty,raw,echo=0,link="$tmp/loader-end" &
socat_pid=$!
while [ ! -e "$tmp/device-end" ] || [ ! -e "$tmp/loader-end" ]; do sleep 0.05; done

rm -f "$out"
dotnet "$device" "$tmp/device-end" "$out" "${device_args[@]}" &
device_pid=$!
while [ ! -e "$out" ]; do
  kill -0 "$device_pid" 2>/dev/null || { echo "stand-in bootloader did not start" >&2; exit 1; }
  sleep 0.05
done

mkdir "$tmp/realdev"
pty=$(readlink "$tmp/loader-end")
status=0
unshare -m --propagation private bash -c '
  set -e
  tmp=$1 name=$2 pty=$3 loader=$4; shift 4
  mount -t tmpfs tmpfs /sys/class/tty
  mkdir -p "/sys/class/tty/$name/device/tty"
  mount --rbind /dev "$tmp/realdev"
  mount -t tmpfs tmpfs /dev
  for n in null zero full random urandom fd stdin stdout stderr pts shm ptmx tty; do
    [ -e "$tmp/realdev/$n" ] && ln -s "$tmp/realdev/$n" "/dev/$n"
  done
  ln -s "$tmp/realdev/${pty#/dev/}" "/dev/$name"
  exec dotnet "$loader" -p "/dev/$name" "$@"
' atmel-flash "$tmp" "$name" "$pty" "$loader" "${loader_args[@]}" || status=$?

echo "received bytes: $out"
exit $status

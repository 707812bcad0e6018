#!/usr/bin/env bash
# Starts the instrument stand-in (stubs/Instrument) on one end of a socat pty pair and links the
# other end as PORT, the name the program's classes open. Prints PORT once the stand-in listens.
# Usage: stubs/instrument.sh [PORT] [DATA.json]; stdin lines "load <mV/V>" set the load on the cell.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
port="${1:-/tmp/instrument/ttyIM0}"
data="${2:-$here/Instrument/instrument.json}"
dll="$here/Instrument/bin/Release/net10.0/Instrument.dll"

if [ ! "$dll" -nt "$here/Instrument/Program.cs" ]; then
    dotnet build "$here/Instrument/Instrument.csproj" -c Release -nologo -v q >&2
fi

mkdir -p "$(dirname "$port")"
socat pty,raw,echo=0,link="$port" pty,raw,echo=0,link="$port.dev" &
socat_pid=$!
trap 'kill $socat_pid ${inst_pid:-} 2>/dev/null || true; wait' EXIT
trap 'exit 143' TERM INT HUP
for _ in $(seq 50); do
    [ -e "$port" ] && [ -e "$port.dev" ] && break
    sleep 0.1
done

dotnet "$dll" "$port.dev" "$data" "$port" <&0 &
inst_pid=$!
wait $inst_pid

#!/usr/bin/env bash
# Starts the stand-in gateway on one end of a socat pty pair and the program (under X, or Xvfb
# when there is no display), and prints the other end's path to type into the start window.
set -e
cd "$(dirname "$0")/.."
dotnet build src -v q -nologo
dotnet build stubs/Gateway -v q -nologo
dir="$(mktemp -d)"
socat pty,raw,echo=0,link="$dir/gateway" pty,raw,echo=0,link="$dir/port" &
trap 'kill $(jobs -p) 2>/dev/null' EXIT
while [ ! -e "$dir/port" ]; do sleep 0.1; done
bash stubs/shim.sh mono stubs/Gateway/bin/Debug/net48/Gateway.exe "$dir/gateway" &
echo "Port to type into the start window: $dir/port"
[ -n "$DISPLAY" ] || x="xvfb-run -a"
bash stubs/shim.sh $x mono src/bin/Debug/net48/MBus_Utility.exe

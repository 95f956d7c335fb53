#!/usr/bin/env bash
# Builds the stand-in's LD_PRELOAD library (stubs/ptyshim.c) and runs the given command with it,
# so that Mono's SerialPort can open the socat pty pair that stands in for the gateway's line.
set -e
here="$(cd "$(dirname "$0")" && pwd)"
mkdir -p "$here/bin"
gcc -shared -fPIC -O2 -o "$here/bin/ptyshim.so" "$here/ptyshim.c" -ldl
export LD_PRELOAD="$here/bin/ptyshim.so${LD_PRELOAD:+:$LD_PRELOAD}"
exec "$@"

#!/usr/bin/env bash
# Stand-in for a serial cable: a linked pty pair (socat). The program opens one end, the device stand-in the other.
# Usage: bash stubs/serial/pty-pair.sh /tmp/ttyMIX0 /tmp/ttyMIX1   (runs until killed)
exec socat -d -d "pty,raw,echo=0,link=${1:-/tmp/ttyMIX0}" "pty,raw,echo=0,link=${2:-/tmp/ttyMIX1}"

#!/usr/bin/env bash
# Builds the Windows system DLL stand-in (libdwtowin32.so) into bin/native/ (or the folder given).
set -euo pipefail
cd "$(dirname "$0")/../.."
out=${1:-bin/native}
mkdir -p "$out"
gcc -shared -fPIC -O2 -Wall -fvisibility=hidden -o "$out/libdwtowin32.so" stubs/native/dwtowin32.c -ldl -lpthread

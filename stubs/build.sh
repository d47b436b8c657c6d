#!/usr/bin/env bash
# Builds the native stand-ins of stubs/ with g++ and puts them in each folder given:
# engine/aw.core.cpp -> libaw.core.so (aw.engine.dll.config maps "aw.core.dll" to it under Mono).
# usage: build.sh OUTDIR...
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
bin="$here/engine/bin"
mkdir -p "$bin"
if [ ! -f "$bin/libaw.core.so" ] || [ "$here/engine/aw.core.cpp" -nt "$bin/libaw.core.so" ]; then
    # Built under a name of its own and moved, so that two builds at once don't mix.
    g++ -std=c++17 -O2 -shared -fPIC -o "$bin/libaw.core.so.$$" "$here/engine/aw.core.cpp" -lpthread
    mv -f "$bin/libaw.core.so.$$" "$bin/libaw.core.so"
fi
for out in "$@"; do
    mkdir -p "$out"
    cp -f "$bin/libaw.core.so" "$out/"
done

#!/usr/bin/env bash
# Starts radika under Mono with the stand-ins of stubs/ (see README):
# - the web stand-in for the outside sites (stubs/WebSites) on 127.0.0.1, reached through http_proxy;
# - a Mono registry holding the .NET Framework 3.5 keys that the start-up check reads;
# - a first-run Setting.xml with LastVersion set, copied beside the program when none is there;
# - an X display from xvfb-run when none is set.
set -eu
root="$(cd "$(dirname "$0")/.." && pwd)"
out="$root/src/radika/bin/Debug/net48"
[ -f "$out/radika.exe" ] || dotnet build "$root/radika.slnx" >/dev/null
[ -f "$out/Setting.xml" ] || cp "$root/stubs/Setting.xml" "$out/Setting.xml"
mkdir -p "$out/registry" && cp -rn "$root/stubs/registry/." "$out/registry/"
port="${RADIKA_WEB_PORT:-8089}"
mono "$root/stubs/WebSites/bin/Debug/net48/WebSites.exe" "$port" &
web=$!
trap 'kill $web 2>/dev/null' EXIT
export http_proxy="http://127.0.0.1:$port/" MONO_IOMAP=all MONO_REGISTRY_PATH="$out/registry"
cd "$out"
if [ -n "${DISPLAY:-}" ]; then mono radika.exe "$@"; else xvfb-run -a mono radika.exe "$@"; fi

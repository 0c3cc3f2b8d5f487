#!/usr/bin/env bash
# Starts radika under Mono with the stand-ins of stubs/ (see README):
# - the web stand-in for the outside sites (stubs/WebSites) on 127.0.0.1, reached through http_proxy;
# - the RTMP stand-in (stubs/RtmpServer) and the RTSP stand-in (stubs/RTSPServer) on 127.0.0.1, whose addresses
#   reach the tuners through the data the web stand-in serves;
# - a Mono registry holding the .NET Framework 3.5 keys that the start-up check reads;
# - a first-run Setting.xml with LastVersion set, copied beside the program when none is there;
# - an X display from xvfb-run when none is set;
# - the culture the program is written for (ja-JP), through LANG.
set -eu
root="$(cd "$(dirname "$0")/.." && pwd)"
out="$root/src/radika/bin/Debug/net48"
[ -f "$out/radika.exe" ] || dotnet build "$root/radika.slnx" >/dev/null
[ -f "$out/Setting.xml" ] || cp "$root/stubs/Setting.xml" "$out/Setting.xml"
mkdir -p "$out/registry" && cp -rn "$root/stubs/registry/." "$out/registry/"
port="${RADIKA_WEB_PORT:-8089}"
export RADIKA_RTMP_URL="rtmp://127.0.0.1:${RADIKA_RTMP_PORT:-1935}" SIMUL_RTSP_BASE="rtsp://127.0.0.1:${RADIKA_RTSP_PORT:-8554}"
mono "$root/stubs/RtmpServer/bin/Debug/net48/RtmpServer.exe" "${RADIKA_RTMP_PORT:-1935}" & rtmp=$!
mono "$root/stubs/RTSPServer/bin/Debug/net48/RTSPServer.exe" "${RADIKA_RTSP_PORT:-8554}" & rtsp=$!
mono "$root/stubs/WebSites/bin/Debug/net48/WebSites.exe" "$port" & web=$!
trap 'kill $web $rtmp $rtsp 2>/dev/null' EXIT
export LANG=ja_JP.UTF-8 http_proxy="http://127.0.0.1:$port/" MONO_IOMAP=all MONO_REGISTRY_PATH="$out/registry"
cd "$out"
if [ -n "${DISPLAY:-}" ]; then mono radika.exe "$@"; else xvfb-run -a mono radika.exe "$@"; fi

#!/bin/bash
# Installs what the build, the tests and the program need here: Debian's packages (Mono, libgdiplus, Xvfb)
# when one is missing, then restores the NuGet packages.
cd "$(dirname "$0")"
packages="mono-complete libgdiplus xvfb xauth gcc zlib1g-dev aravis-tools libreoffice-writer-nogui socat xdotool ffmpeg"
missing=""
for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends $missing >/dev/null || exit 1
fi
dotnet restore SmartView.slnx -nologo -v q || exit 1

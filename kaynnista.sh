#!/usr/bin/env bash
# Starts the meter here: Hamlib's rigctld with its dummy rig on loopback, asetukset.txt pointed at
# it, and Hamlib_Mittari.exe under Mono (under Xvfb where there is no display).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Hamlib_Mittari.csproj -nologo -v q
kansio=bin/Debug/net48

rigctld -m 1 -P RIG -T 127.0.0.1 -t 4532 &
rig=$!
trap "kill $rig" EXIT

# The default IP in Muuttujat is a LAN address; this run talks to the rigctld above.
{ grep -sv '^IP=' "$kansio/asetukset.txt" || true; echo "IP=127.0.0.1"; } > "$kansio/asetukset.uusi"
mv "$kansio/asetukset.uusi" "$kansio/asetukset.txt"

if [ -n "${DISPLAY:-}" ]; then
    mono "$kansio/Hamlib_Mittari.exe"
else
    xvfb-run -a mono "$kansio/Hamlib_Mittari.exe"
fi

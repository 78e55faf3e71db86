#!/usr/bin/env bash
# Remakes the silent songs beside this script (Debian's vorbis-tools: oggenc). The songs are
# committed because the build can't encode Vorbis; the content build copies them into Content/Music
# and writes each one's Song .xnb. Each line: file name, then length in seconds.
set -euo pipefail
cd "$(dirname "$0")"
while read -r seconds name; do
    head -c $((8000 * 2 * seconds)) /dev/zero | oggenc -Q -r -B 16 -C 1 -R 8000 -q -1 -o "$name.ogg" -
done <<'LIST'
20 BlankMusic
185 Wizardtorium
200 Air Prelude
190 Aftermath
210 Water Prelude
205 Earth Prelude
240 Nature
LIST

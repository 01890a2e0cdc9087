#!/usr/bin/env bash
# Starts MariaDB, loads the schema into the program's database if it is empty, builds and runs the program: scripts/run.sh
set -euo pipefail
cd "$(dirname "$0")/.."
scripts/setup.sh accesstrack
dotnet build src/AccessTrackControlManager -nologo -v q
cd src/AccessTrackControlManager/bin/Debug/net48
if [ -n "${DISPLAY:-}" ]; then exec mono AccessTrackControlManager.exe; else exec xvfb-run -a mono AccessTrackControlManager.exe; fi

#!/bin/sh
# Starts the program DBASampleTool under Mono (in Xvfb when there is no display).
cd "$(dirname "$0")" || exit 1
exe=004_Assemblies/src/VistaDBSamples/DBASampleTool/bin/Release/net48/DBASampleTool.exe
if [ ! -f "$exe" ]; then
    echo "DBASampleTool does not build yet; nothing to start."
    exit 1
fi
if [ -z "$DISPLAY" ]; then
    exec xvfb-run -a mono "$exe" "$@"
fi
exec mono "$exe" "$@"

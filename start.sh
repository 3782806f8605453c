#!/bin/sh
# Starts the program DBASampleTool under Mono (in Xvfb when there is no display).
cd "$(dirname "$0")" || exit 1
project=004_Assemblies/src/VistaDBSamples/DBASampleTool
exe=$project/bin/Release/net48/DBASampleTool.exe
dotnet build "$project/DBASampleTool.csproj" -c Release -nologo -v quiet || exit 1
if [ -z "$DISPLAY" ]; then
    exec xvfb-run -a -s "-screen 0 1280x1024x24" mono "$exe" "$@"
fi
exec mono "$exe" "$@"

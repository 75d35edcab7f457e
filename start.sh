#!/bin/sh
# The game with the web-service stand-in beside it: the stand-in points the game's dev config at itself,
# the game reads this script's input, and the stand-in stops when the game ends.
cd "$(dirname "$0")" || exit 1
dotnet build -nologo -v q stubs/WebService/WebService.csproj >/dev/null || exit 1
dotnet stubs/WebService/bin/Debug/net10.0/WebService.dll --dev-config &
service=$!
dotnet run --project src/Game.csproj
status=$?
kill "$service"
exit $status

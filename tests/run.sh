#!/usr/bin/env bash
# Installs what the machine lacks, builds everything and runs all tests under Mono.
set -eu
cd "$(dirname "$0")/.."
missing=""
for package in mono-devel libmono-system-windows-forms4.0-cil libmono-system-web-services4.0-cil xvfb; do
  dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi
dotnet build Ralviro.sln -c Release
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
export MONO_IOMAP=all
xvfb-run -a mono "$runner" tests/bin/Release/net48/Ralviro.Tests.dll -parallel none

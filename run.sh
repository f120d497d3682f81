#!/usr/bin/env bash
# Builds CDG Creator and runs its tests or starts it, under Mono: ./run.sh test | ./run.sh start
set -euo pipefail
cd "$(dirname "$0")"

# Mono runs the net48 build; Xvfb gives it a screen where there is none
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null; then
  sudo=""; [ "$(id -u)" = 0 ] || sudo=sudo
  $sudo apt-get update -q
  DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -q mono-devel xvfb xauth
fi

# Settings, licence and quota files go to a fresh folder, never to the user's own
export XDG_CONFIG_HOME="$(mktemp -d)"
screen=(xvfb-run -a -s "-screen 0 1280x1024x24")

case "${1:-}" in
  test)
    dotnet build tests/CdgCreator.Tests -c Release -nologo -v q
    packages="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')"
    "${screen[@]}" mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
      tests/CdgCreator.Tests/bin/Release/net48/CdgCreator.Tests.dll
    ;;
  start)
    dotnet build src -c Release -nologo -v q
    [ -n "${DISPLAY:-}" ] && screen=()
    "${screen[@]}" mono src/bin/Release/net48/CdgCreator.exe
    ;;
  *)
    echo "usage: $0 test|start" >&2
    exit 2
    ;;
esac

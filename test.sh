#!/usr/bin/env bash
# Builds the library and runs all its tests under Mono (Windows Forms tests under Xvfb).
set -eu
cd "$(dirname "$0")"
need=""
command -v mono >/dev/null || need="$need mono-complete"
command -v xvfb-run >/dev/null || need="$need xvfb xauth"
if [ -n "$need" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi
xvfb-run -a dotnet test tests/CommonUtil.Tests "$@"

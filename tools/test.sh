#!/usr/bin/env bash
# Builds every part (Backend.sln) and runs every test. Used by the README and by .ci/run.
set -euo pipefail
# WinForms under Mono (the settings tool's test) draws on an X display: without one, run under a private Xvfb.
[ -n "${DISPLAY:-}" ] || exec xvfb-run -a bash "$0" "$@"
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build Backend.sln -nologo -v q -clp:NoSummary
log="$(mktemp)"
if ! dotnet test Backend.sln --no-build -nologo 2>&1 | tee "$log"; then
  # Mono 6.8 now and then crashes while test classes load assemblies side by side (README, Known limits):
  # only then are the tests run once more; a test that fails fails the run.
  grep -q "Test host process crashed" "$log" || exit 1
  echo "The test host crashed (Mono): running the tests once more."
  dotnet test Backend.sln --no-build -nologo
fi

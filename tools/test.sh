#!/usr/bin/env bash
# Builds every part (Backend.sln) and runs every test. Used by the README and by .ci/run.
set -euo pipefail
# WinForms under Mono (the settings tool's test) draws on an X display: without one, run under a private Xvfb.
[ -n "${DISPLAY:-}" ] || exec xvfb-run -a bash "$0" "$@"
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build Backend.sln -nologo -v q -clp:NoSummary
log="$(mktemp)"
# Mono 6.8 now and then crashes while test classes load assemblies side by side (README, Known limits): only
# then are the tests run again, at most twice; a test that fails fails the run.
for run in 1 2 3; do
  dotnet test Backend.sln --no-build -nologo 2>&1 | tee "$log" && exit 0
  grep -q "Test host process crashed" "$log" && [ $run -lt 3 ] || exit 1
  echo "The test host crashed (Mono): running the tests again."
done

#!/usr/bin/env bash
# Builds every part (Backend.sln) and runs every test. Used by the README and by .ci/run.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build Backend.sln -nologo -v q -clp:NoSummary
dotnet test Backend.sln --no-build -nologo

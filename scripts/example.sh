#!/usr/bin/env bash
# Starts the example program: bash scripts/example.sh COMMAND [ARGS...]
set -euo pipefail
root=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
source "$root/scripts/db.sh"
cd "$root"
dotnet build -v q -nologo example/Example.csproj >/dev/null
mono example/bin/Debug/net48/Example.exe "$@"

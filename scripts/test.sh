#!/usr/bin/env bash
# Builds DomainModel.Core and runs its tests under Mono against the local MariaDB.
set -euo pipefail
root=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
source "$root/scripts/db.sh"
eventlog=$(mktemp -d)
export MONO_EVENTLOG_TYPE=local:$eventlog
cd "$root"
dotnet test tests/DomainModel.Core.Tests/DomainModel.Core.Tests.csproj

#!/usr/bin/env bash
# Builds and runs the tests on a clean checkout: scripts/test.sh
set -euo pipefail
cd "$(dirname "$0")/.."
scripts/setup.sh accesstrack_test
mariadb --protocol=tcp -h127.0.0.1 -P3306 -uaccesstrack -paccesstrack -e "DROP DATABASE IF EXISTS accesstrack_test; CREATE DATABASE accesstrack_test CHARACTER SET utf8mb4;"
[ ! -f src/AccessLogic/schema.sql ] || mariadb --protocol=tcp -h127.0.0.1 -P3306 -uaccesstrack -paccesstrack accesstrack_test < src/AccessLogic/schema.sql
mariadb --protocol=tcp -h127.0.0.1 -P3306 -uaccesstrack -paccesstrack -e "DROP DATABASE IF EXISTS accesstrack_pos_test; CREATE DATABASE accesstrack_pos_test CHARACTER SET utf8mb4;"
[ ! -f src/AccessLogic/pos-schema.sql ] || mariadb --protocol=tcp -h127.0.0.1 -P3306 -uaccesstrack -paccesstrack accesstrack_pos_test < src/AccessLogic/pos-schema.sql
dotnet build tests/AccessTrackControlManager.Tests -nologo -v q
RUNNER="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb-run -a mono "$RUNNER" tests/AccessTrackControlManager.Tests/bin/Debug/net48/AccessTrackControlManager.Tests.dll -parallel none "$@"

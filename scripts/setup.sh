#!/usr/bin/env bash
# Installs what the project needs on a new Debian machine, starts MariaDB on 127.0.0.1:3306
# and creates a database with the schema: scripts/setup.sh <database>
set -euo pipefail
cd "$(dirname "$0")/.."

SUDO=""; [ "$(id -u)" = 0 ] || SUDO="sudo"
NEEDED=""
command -v mono >/dev/null || NEEDED="$NEEDED mono-devel"
[ -e /usr/lib/libgdiplus.so ] || [ -e /usr/lib/libgdiplus.so.0 ] || ls /usr/lib/*/libgdiplus.so* >/dev/null 2>&1 || NEEDED="$NEEDED libgdiplus"
command -v xvfb-run >/dev/null || NEEDED="$NEEDED xvfb xauth"
command -v mariadbd >/dev/null || [ -x /usr/sbin/mariadbd ] || NEEDED="$NEEDED mariadb-server"
if [ -n "$NEEDED" ]; then
    $SUDO apt-get update -qq
    DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y -qq $NEEDED >/dev/null
fi

DATA="${MARIADB_DATA:-/tmp/accesstrack-mariadb}"
SOCK="$DATA/mariadb.sock"
# ping answers 0 whenever a server listens, even one that refuses this user
if ! mariadb-admin --protocol=tcp -h127.0.0.1 -P3306 ping >/dev/null 2>&1; then
    if [ ! -d "$DATA/mysql" ]; then
        mkdir -p "$DATA"
        mariadb-install-db --no-defaults --user=mysql --datadir="$DATA" --auth-root-authentication-method=socket >/dev/null
    fi
    chown -R mysql:mysql "$DATA" 2>/dev/null || true
    (/usr/sbin/mariadbd --no-defaults --user=mysql --datadir="$DATA" --socket="$SOCK" --pid-file="$DATA/mariadb.pid" \
        --bind-address=127.0.0.1 --port=3306 --log-error="$DATA/error.log" >/dev/null 2>&1 &)
    for i in $(seq 1 60); do
        mariadb-admin --socket="$SOCK" -uroot ping >/dev/null 2>&1 && break
        sleep 1
    done
fi

DB="${1:-accesstrack}"
ROOT="mariadb --socket=$SOCK -uroot"
[ -S "$SOCK" ] || ROOT="$SUDO mariadb -uroot"   # a MariaDB service of the machine
$ROOT -e "CREATE USER IF NOT EXISTS 'accesstrack'@'127.0.0.1' IDENTIFIED BY 'accesstrack';
          CREATE USER IF NOT EXISTS 'accesstrack'@'localhost' IDENTIFIED BY 'accesstrack';
          GRANT ALL ON *.* TO 'accesstrack'@'127.0.0.1'; GRANT ALL ON *.* TO 'accesstrack'@'localhost';
          CREATE DATABASE IF NOT EXISTS \`$DB\` CHARACTER SET utf8mb4;"
CLIENT="mariadb --protocol=tcp -h127.0.0.1 -P3306 -uaccesstrack -paccesstrack"
if [ -f src/AccessLogic/schema.sql ] && [ "$($CLIENT -N -e "SELECT COUNT(*) FROM information_schema.tables WHERE table_schema='$DB'")" = 0 ]; then
    $CLIENT "$DB" < src/AccessLogic/schema.sql
fi
POS="${2:-accesstrack_pos}"
$ROOT -e "CREATE DATABASE IF NOT EXISTS \`$POS\` CHARACTER SET utf8mb4;"
if [ -f src/AccessLogic/pos-schema.sql ] && [ "$($CLIENT -N -e "SELECT COUNT(*) FROM information_schema.tables WHERE table_schema='$POS'")" = 0 ]; then
    $CLIENT "$POS" < src/AccessLogic/pos-schema.sql
fi

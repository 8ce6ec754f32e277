#!/usr/bin/env bash
# Sourced by test.sh and example.sh: installs what is missing, brings up a local MariaDB on
# 127.0.0.1:3306 (data in a temporary folder) when none answers there, creates the database and
# user of db.env, loads example/schema.sql and exports DOMAINMODEL_DB, the connection setting.
set -euo pipefail
root=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
source "$root/scripts/db.env"

missing=()
for package in mono-devel libgdiplus mariadb-server; do
  dpkg -s "$package" >/dev/null 2>&1 || missing+=("$package")
done
if [ ${#missing[@]} -gt 0 ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
fi

dbdir=${TMPDIR:-/tmp}/domainmodel-mariadb
socket=$dbdir/mysqld.sock
if ! mysqladmin --protocol=tcp -h127.0.0.1 -P3306 ping >/dev/null 2>&1; then
  if [ ! -d "$dbdir/data/mysql" ]; then
    mkdir -p "$dbdir"
    mariadb-install-db --user=root --datadir="$dbdir/data" --auth-root-authentication-method=socket >/dev/null
  fi
  (mariadbd --user=root --datadir="$dbdir/data" --socket="$socket" --port=3306 --bind-address=127.0.0.1 \
    --skip-log-bin --log-error="$dbdir/error.log" >/dev/null 2>&1 &)
  for _ in $(seq 60); do
    mysqladmin --protocol=tcp -h127.0.0.1 -P3306 ping >/dev/null 2>&1 && break
    sleep 1
  done
fi

admin=(mariadb -uroot)
[ -S "$socket" ] && admin+=(--socket="$socket")
"${admin[@]}" <<SQL
CREATE DATABASE IF NOT EXISTS \`$DB_NAME\`;
CREATE USER IF NOT EXISTS '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PASSWORD';
CREATE USER IF NOT EXISTS '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PASSWORD';
GRANT ALL ON \`$DB_NAME\`.* TO '$DB_USER'@'127.0.0.1';
GRANT ALL ON \`$DB_NAME\`.* TO '$DB_USER'@'localhost';
SQL
mariadb --protocol=tcp -h127.0.0.1 -P3306 -u"$DB_USER" -p"$DB_PASSWORD" "$DB_NAME" < "$root/example/schema.sql"

export DOMAINMODEL_DB="Server=127.0.0.1; database=$DB_NAME; User ID=$DB_USER;Pwd=$DB_PASSWORD;enlist=true"
export MONO_IOMAP=all

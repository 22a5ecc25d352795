#!/usr/bin/env bash
# Sets up the local database that ElbeRex's example and tests read over ODBC (run as root; safe to run again):
# Debian's PostgreSQL + unixODBC + psqlODBC, the server started on this machine only (localhost),
# database/role "elberex" (password "elberex"), the ODBC data source "ElbeRex" in /etc/odbc.ini,
# and the small table "elberex_rows".
set -eu
export DEBIAN_FRONTEND=noninteractive
pkgs="postgresql unixodbc odbc-postgresql"
dpkg -s $pkgs >/dev/null 2>&1 || apt-get install -y $pkgs

# A cluster, listening on localhost only, started.
if [ -z "$(pg_lsclusters -h)" ]; then
  pg_createcluster "$(ls /usr/lib/postgresql | sort -V | tail -1)" main
fi
read -r ver name port status _ < <(pg_lsclusters -h | head -1)
conf=/etc/postgresql/$ver/$name/postgresql.conf
grep -q "^listen_addresses = 'localhost'" "$conf" || echo "listen_addresses = 'localhost'" >> "$conf"
[ "$status" = online ] || pg_ctlcluster "$ver" "$name" start

sql() { su postgres -c "psql -p $port -v ON_ERROR_STOP=1 -qAt $*"; }
[ "$(sql "-c \"SELECT 1 FROM pg_roles WHERE rolname='elberex'\"")" = 1 ] ||
  sql "-c \"CREATE ROLE elberex LOGIN PASSWORD 'elberex'\""
[ "$(sql "-c \"SELECT 1 FROM pg_database WHERE datname='elberex'\"")" = 1 ] ||
  sql "-c \"CREATE DATABASE elberex OWNER elberex\""

# The driver (registered by odbc-postgresql) and the data source.
odbcinst -q -d -n "PostgreSQL Unicode" >/dev/null 2>&1 ||
  odbcinst -i -d -f /usr/share/psqlodbc/odbcinst.ini.template
dsn=$(mktemp)
printf '[ElbeRex]\nDriver = PostgreSQL Unicode\nServername = localhost\nPort = %s\nDatabase = elberex\nUsername = elberex\nPassword = elberex\n' "$port" > "$dsn"
odbcinst -i -s -l -f "$dsn" >/dev/null
rm -f "$dsn"

# The small table: three rows, one with NULL columns.
PGPASSWORD=elberex psql -h localhost -p "$port" -U elberex -d elberex -v ON_ERROR_STOP=1 -q <<'EOF'
SET client_min_messages = warning;
CREATE TABLE IF NOT EXISTS elberex_rows (id int PRIMARY KEY, name varchar(20), note varchar(40));
INSERT INTO elberex_rows VALUES (1, 'one', 'first'), (2, 'two', NULL), (3, 'three', 'last') ON CONFLICT (id) DO NOTHING;
EOF
echo "ElbeRex database ready: DSN=ElbeRex (PostgreSQL $ver, localhost:$port)"

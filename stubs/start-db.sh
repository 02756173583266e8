#!/usr/bin/env bash
# Stand-in for SQL Server running on PostgreSQL: installs and starts PostgreSQL 15, creates role welririx and database hits
# (anew with --fresh), runs setup.sql.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v pg_ctlcluster >/dev/null || [ ! -d /usr/lib/postgresql/15 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
# DB_CLUSTER and PGPORT pick another cluster (default: main on 5432, the port App.config names).
cluster=${DB_CLUSTER:-main}
export PGPORT=${PGPORT:-5432}
if ! pg_lsclusters -h | grep -q "^15 *$cluster "; then
    pg_createcluster 15 "$cluster" --port "$PGPORT" >/dev/null
fi
if ! pg_lsclusters -h | grep -q "^15 *$cluster .* online"; then
    pg_ctlcluster 15 "$cluster" start
fi
for i in $(seq 1 30); do
    su postgres -c "psql -qAtc 'select 1'" >/dev/null 2>&1 && break
    sleep 1
done
su postgres -c "psql -qAtc \"select 1 from pg_roles where rolname = 'welririx'\"" | grep -q 1 \
    || su postgres -c "psql -qc \"create role welririx\""
su postgres -c "psql -qc \"alter role welririx login superuser password 'welririx'\""
# --fresh drops the database first, so the product schema can be created anew.
[ "${1:-}" != --fresh ] || su postgres -c "dropdb --if-exists hits"
su postgres -c "psql -qAtc \"select 1 from pg_database where datname = 'hits'\"" | grep -q 1 \
    || su postgres -c "createdb -O welririx hits"
PGPASSWORD=welririx PGOPTIONS="-c client_min_messages=warning" psql -q -h 127.0.0.1 -U welririx -d hits -v ON_ERROR_STOP=1 -f setup.sql

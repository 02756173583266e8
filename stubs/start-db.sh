#!/usr/bin/env bash
# Stand-in for SQL Server running on PostgreSQL: installs and starts PostgreSQL 15, creates role welririx and databases hits
# and hits2 (anew with --fresh), runs setup.sql in each.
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
# --fresh drops the databases first, so the product schema can be created anew. hits2 is a second, empty
# database to import deployment files into.
for db in hits hits2; do
    [ "${1:-}" != --fresh ] || su postgres -c "dropdb --if-exists $db"
    su postgres -c "psql -qAtc \"select 1 from pg_database where datname = '$db'\"" | grep -q 1 \
        || su postgres -c "createdb -O welririx $db"
    PGPASSWORD=welririx PGOPTIONS="-c client_min_messages=warning" psql -q -h 127.0.0.1 -U welririx -d $db -v ON_ERROR_STOP=1 -f setup.sql
done

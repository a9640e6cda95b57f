#!/usr/bin/env bash
# Creates the role dbviewer (the login of App.config) and the database named by the first
# argument (driving_school when none is given) anew, and loads db/schema.sql into it.
# Run as root on the machine whose PostgreSQL is running.
set -euo pipefail
database="${1:-driving_school}"
here="$(cd "$(dirname "$0")" && pwd)"

su postgres -c "psql -v ON_ERROR_STOP=1 -q" <<SQL
do \$\$ begin
    if not exists (select from pg_roles where rolname = 'dbviewer') then
        create role dbviewer login password 'dbviewer';
    end if;
end \$\$;
drop database if exists $database;
create database $database owner dbviewer;
SQL

PGPASSWORD=dbviewer psql -h localhost -U dbviewer -d "$database" -v ON_ERROR_STOP=1 -q -f "$here/schema.sql"

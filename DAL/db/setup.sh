#!/bin/bash
# Creates the plaza's database afresh on this machine's PostgreSQL (started if it is not
# running) and loads the schema and the seed: every run starts from the same data.
set -e
cd "$(dirname "$0")"
pg_isready -q -h 127.0.0.1 || service postgresql start
until pg_isready -q -h 127.0.0.1; do sleep 1; done
runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 <<'SQL'
SET client_min_messages = warning;
DROP DATABASE IF EXISTS tollplaza WITH (FORCE);
DROP ROLE IF EXISTS tollplaza;
CREATE ROLE tollplaza LOGIN PASSWORD 'tollplaza';
CREATE DATABASE tollplaza OWNER tollplaza;
SQL
PGPASSWORD=tollplaza psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U tollplaza -d tollplaza -f schema.sql -f seed.sql

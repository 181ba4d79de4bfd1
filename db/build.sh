#!/bin/sh
# Builds db/data, the Oracle stand-in's data folder: one SQLite file a service, from schema.sql
# and that service's rows.
cd "$(dirname "$0")" && rm -rf data && mkdir data || exit 1
for service in ebc rangpur bogura; do
    cat schema.sql "$service.sql" | sqlite3 "data/$service.db" || exit 1
done

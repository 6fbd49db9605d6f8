#!/bin/sh
# Starts the SQL Server stand-in on 127.0.0.1:14330 with a fresh sample database (the MDAS
# schema, its reference data and sample-data.sql), then the MDAS example against it.
set -e
here=$(cd "$(dirname "$0")" && pwd)
root=$(cd "$here/../.." && pwd)
work=$(mktemp -d)
dotnet "$root/stubs/SqlServer/bin/Debug/net10.0/SqlServerStandIn.dll" --port 14330 --database "$work/mdas.db" \
    --schema "$root/002_LORLANIXMDAS/database/schema.sql" \
    --data "$root/002_LORLANIXMDAS/database/reference-data.sql" --data "$here/sample-data.sql" > "$work/server.log" &
server=$!
trap 'kill $server; rm -rf "$work"' EXIT
for i in $(seq 100); do grep -q listening "$work/server.log" && break; sleep 0.2; done
cd "$here"
mono bin/Debug/net48/MDASExample.exe

#!/bin/bash
# Starts and stops the SQL Server stand-in (see README): a PostgreSQL cluster in a folder of the
# run and the TDS endpoint on 127.0.0.1 in front of it.
#   sqlserver.sh start <folder>   prints the SqlClient connection string of the sa login
#   sqlserver.sh stop <folder>    stops both by the process ids kept in the folder
# Settings: SQLSERVER_PORT (TDS, default 14333), SQLSERVER_PG_PORT (PostgreSQL, default 54333),
# SQLSERVER_SA_PASSWORD (default: a new random one, kept in the folder).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
command="${1:?start or stop}"
folder="$(mkdir -p "${2:?folder}" && cd "$2" && pwd)"
port="${SQLSERVER_PORT:-14333}"
pgport="${SQLSERVER_PG_PORT:-54333}"
pgbin="$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)"

# PostgreSQL refuses to run as root: it then runs as the postgres account.
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }

case "$command" in
start)
    if [ ! -f "$folder/pgdata/PG_VERSION" ]; then
        [ "$(id -u)" = 0 ] && chown postgres "$folder"
        as_pg "$pgbin/initdb" -D "$folder/pgdata" -A trust -U postgres -E UTF8 > "$folder/initdb.log"
    fi
    as_pg "$pgbin/pg_ctl" -D "$folder/pgdata" -l "$folder/postgres.log" -w \
        -o "-p $pgport -k $folder -c listen_addresses=127.0.0.1" start > /dev/null
    head -1 "$folder/pgdata/postmaster.pid" > "$folder/postgres.pid"

    password="${SQLSERVER_SA_PASSWORD:-}"
    if [ -z "$password" ]; then
        [ -f "$folder/sa-password" ] || head -c 12 /dev/urandom | base64 | tr -d '/+=' > "$folder/sa-password"
        password="$(cat "$folder/sa-password")"
    fi
    dll="$here/bin/Debug/net10.0/SqlServer.dll"
    [ -f "$dll" ] || dotnet build "$here/SqlServer.csproj" > "$folder/build.log"
    nohup dotnet "$dll" --port "$port" --sa-password "$password" \
        --postgres "Host=127.0.0.1;Port=$pgport;Username=postgres;Database=postgres" > "$folder/sqlserver.log" 2>&1 &
    echo $! > "$folder/sqlserver.pid"
    for _ in $(seq 1 100); do
        if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
            echo "Data Source=127.0.0.1,$port;User ID=sa;Password=$password"
            exit 0
        fi
        kill -0 "$(cat "$folder/sqlserver.pid")" 2>/dev/null || break
        sleep 0.2
    done
    echo "The SQL Server stand-in did not start; see $folder/sqlserver.log" >&2
    exit 1
    ;;
stop)
    if [ -f "$folder/sqlserver.pid" ]; then kill "$(cat "$folder/sqlserver.pid")" 2>/dev/null || true; rm -f "$folder/sqlserver.pid"; fi
    if [ -f "$folder/postgres.pid" ]; then
        as_pg "$pgbin/pg_ctl" -D "$folder/pgdata" -m fast -w stop > /dev/null 2>&1 || kill "$(cat "$folder/postgres.pid")" 2>/dev/null || true
        rm -f "$folder/postgres.pid"
    fi
    ;;
*)
    echo "usage: $0 start|stop <folder>" >&2
    exit 2
    ;;
esac

#!/usr/bin/env bash
# The project's one entry point (stand-in for the host's environment):
#   wv.sh test   install what is missing, start MariaDB, load stubs/db and sql/, build, run the tests
#   wv.sh start  the same setup, then lay out the site and serve it; prints the address
#   wv.sh db     install and (re)load the database only
# Settings: WV_DB_PORT (3307), WV_DB_DIR (/tmp/wvsuite-mariadb), WV_PORT (8080, the host's port).
set -euo pipefail
root=$(cd "$(dirname "$0")/../.." && pwd)
export WV_DB_PORT=${WV_DB_PORT:-3307}
export WV_DB_DIR=${WV_DB_DIR:-/tmp/wvsuite-mariadb}
export WV_PORT=${WV_PORT:-8080}
export WVSUITE_DB="Server=127.0.0.1;Port=$WV_DB_PORT;Database=dbo;User ID=wvsuite;Password=wvsuite"
export MONO_IOMAP=all
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

install() {
    local missing=()
    command -v mono >/dev/null || missing+=(mono-complete)
    command -v mariadbd >/dev/null || [ -x /usr/sbin/mariadbd ] || missing+=(mariadb-server)
    if [ ${#missing[@]} -gt 0 ]; then
        apt-get update -qq
        DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
    fi
}

sql() { mariadb --protocol=socket -S "$WV_DB_DIR/mysqld.sock" -uroot "$@"; }

start_db() {
    if ! sql -e 'select 1' >/dev/null 2>&1; then
        if [ ! -d "$WV_DB_DIR/mysql" ]; then
            mkdir -p "$WV_DB_DIR"
            mariadb-install-db --user=root --datadir="$WV_DB_DIR/data" --auth-root-authentication-method=socket >/dev/null
            touch "$WV_DB_DIR/mysql"
        fi
        /usr/sbin/mariadbd --user=root --datadir="$WV_DB_DIR/data" --socket="$WV_DB_DIR/mysqld.sock" \
            --port="$WV_DB_PORT" --bind-address=127.0.0.1 --sql-mode=MSSQL --log-bin-trust-function-creators=1 \
            --pid-file="$WV_DB_DIR/mysqld.pid" >"$WV_DB_DIR/mysqld.log" 2>&1 &
        for _ in $(seq 60); do sql -e 'select 1' >/dev/null 2>&1 && break; sleep 0.5; done
    fi
}

load_db() {
    sql -e "drop database if exists dbo; create database dbo;
            create user if not exists 'wvsuite'@'127.0.0.1' identified by 'wvsuite';
            grant all on dbo.* to 'wvsuite'@'127.0.0.1';"
    # host schema (stubs/db/0*), the suite's objects (sql/), then sample data (stubs/db/1* and up)
    for f in "$root"/stubs/db/0*.sql "$root"/sql/*.sql "$root"/stubs/db/[1-9]*.sql; do
        sql dbo < "$f" || { echo "loading $f failed" >&2; exit 1; }
    done
}

setup() { install; start_db; load_db; }

case "${1:-test}" in
    db) setup ;;
    test)
        setup
        cd "$root"
        dotnet test wvSuite.sln 2>&1 | tee /tmp/wvsuite-test.log
        exit "${PIPESTATUS[0]}" ;;
    start)
        setup
        exec bash "$root/stubs/host/start.sh" ;;
    *) echo "usage: $0 test|start|db" >&2; exit 2 ;;
esac

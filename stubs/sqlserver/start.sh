#!/usr/bin/env bash
# SQL Server stand-in, not SQL Server: installs Debian's MariaDB when missing, starts it on 127.0.0.1
# in sql_mode MSSQL (which takes the code's [bracket] names; [dbo] is a database) and creates the table.
# Running it again does no harm.
set -e
cd "$(dirname "$0")"
if ! command -v mariadbd >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
    mkdir -p /run/mysqld
    chown mysql:mysql /run/mysqld
    mariadbd --user=mysql --bind-address=127.0.0.1 --sql-mode=MSSQL </dev/null >/dev/null 2>&1 &
    until mariadb-admin ping >/dev/null 2>&1; do sleep 1; done
fi
mariadb < schema.sql

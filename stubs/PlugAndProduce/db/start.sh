#!/bin/sh
# Stand-in database of the aggregating OPC UA server: installs MariaDB from Debian's packages if it
# is missing, starts it, and creates database expi40 with user expi (password expi), the schema of
# src/OpcUaClientLib and the seed rows beside this script.
set -e
cd "$(dirname "$0")"
if [ ! -x /usr/sbin/mariadbd ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
    mkdir -p /run/mysqld
    chown mysql:mysql /run/mysqld
    mariadbd-safe >/dev/null 2>&1 &
    for i in $(seq 30); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mariadb -e "CREATE DATABASE IF NOT EXISTS expi40;
    CREATE USER IF NOT EXISTS 'expi'@'localhost' IDENTIFIED BY 'expi';
    GRANT ALL ON expi40.* TO 'expi'@'localhost';"
mariadb expi40 < ../../../src/OpcUaClientLib/schema.sql
mariadb expi40 < seed.sql

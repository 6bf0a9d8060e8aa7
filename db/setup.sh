#!/usr/bin/env bash
# Creates the quatefendb database and its user on the local MariaDB server and loads db/schema.sql.
set -euo pipefail
cd "$(dirname "$0")"
mysql -e "CREATE DATABASE IF NOT EXISTS quatefendb;
  CREATE USER IF NOT EXISTS 'quatefen'@'localhost' IDENTIFIED BY 'quatefen';
  CREATE USER IF NOT EXISTS 'quatefen'@'127.0.0.1' IDENTIFIED BY 'quatefen';
  GRANT ALL ON quatefendb.* TO 'quatefen'@'localhost';
  GRANT ALL ON quatefendb.* TO 'quatefen'@'127.0.0.1';"
mysql quatefendb < schema.sql

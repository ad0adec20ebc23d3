#!/bin/bash
# Starts Debian's Firebird 3 server (firebird3.0-server) on 127.0.0.1:3050 as user firebird, with the login
# BRILANEX (password brilanex) that a Firebird Parametros.ini names; safe to run again when it is up.
# With an argument NAME it then loads Ixvinia2003Fb.sql into a new database file /var/lib/firebird/3.0/data/NAME.fdb,
# created by BRILANEX (an administrator, which Firebird 3 asks of who creates a database), so that it owns the tables.
set -e
DIR="$(cd "$(dirname "$0")" && pwd)"
. /etc/firebird/3.0/SYSDBA.password
listening() { (exec 3<>/dev/tcp/127.0.0.1/3050) 2>/dev/null; }
listening || su firebird -s /bin/sh -c '/usr/sbin/fbguard -daemon -forever'
for i in $(seq 60); do listening && break; sleep 0.5; done
gsec -user "$ISC_USER" -password "$ISC_PASSWORD" -display BRILANEX | grep -q BRILANEX \
  || gsec -user "$ISC_USER" -password "$ISC_PASSWORD" -add BRILANEX -pw brilanex -admin yes
if [ $# -gt 0 ]; then
  FDB="/var/lib/firebird/3.0/data/$1.fdb"
  rm -f "$FDB"
  { echo "CREATE DATABASE '127.0.0.1:$FDB' USER 'BRILANEX' PASSWORD 'brilanex' ROLE 'RDB\$ADMIN' DEFAULT CHARACTER SET UTF8;"; cat "$DIR/Ixvinia2003Fb.sql"; } | isql-fb -q -bail -ch UTF8
fi

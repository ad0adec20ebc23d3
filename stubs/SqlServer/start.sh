#!/bin/bash
# Starts PostgreSQL and the SQL Server stand-in (TDS on 127.0.0.1); safe to run again when both are up.
# With arguments script=FILE database=NAME it then loads that T-SQL script into a new database NAME.
set -e
DIR="$(cd "$(dirname "$0")" && pwd)"
setting() { grep -E "^$1=" "$DIR/SqlServer.settings" | head -1 | cut -d= -f2-; }
PORT="$(setting port)"; LISTEN="$(setting listen)"; PGUSER_="$(setting pg_user)"; PGPASS="$(setting pg_password)"

command -v pg_ctlcluster >/dev/null || { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null; }
PGVER="$(ls /etc/postgresql | sort -n | tail -1)"
pg_ctlcluster "$PGVER" main status >/dev/null 2>&1 || pg_ctlcluster "$PGVER" main start
for i in $(seq 30); do pg_isready -q -h 127.0.0.1 && break; sleep 1; done
# the stand-in's role (superuser: it creates each database on first use and the helper objects in it)
su postgres -c "psql -qtAc \"SELECT 1 FROM pg_roles WHERE rolname = '$PGUSER_'\"" | grep -q 1 \
  || su postgres -c "psql -qc \"CREATE ROLE $PGUSER_ LOGIN SUPERUSER PASSWORD '$PGPASS'\""

DLL="$DIR/bin/Release/net10.0/SqlServer.dll"
listening() { (exec 3<>"/dev/tcp/$LISTEN/$PORT") 2>/dev/null; }
if listening; then echo "SQL Server stand-in already listening on $LISTEN:$PORT"
else
  dotnet build -c Release -v q -nologo "$DIR/SqlServer.csproj" >/dev/null
  # the descriptors above 2 (a caller's flock on the tests' lock, for one) stay with the caller
  nohup dotnet "$DLL" > "${SQLSERVER_LOG:-/tmp/sqlserver-standin.log}" 2>&1 3>&- 4>&- 5>&- 6>&- 7>&- 8>&- 9>&- &
  for i in $(seq 60); do listening && break; sleep 0.5; done
  listening || { echo "SQL Server stand-in did not start; see ${SQLSERVER_LOG:-/tmp/sqlserver-standin.log}" >&2; exit 1; }
  echo "SQL Server stand-in listening on $LISTEN:$PORT (pid $!)"
fi
# arguments (script=FILE database=NAME) load a T-SQL script through it
# (a stand-in started from another checkout leaves this one's DLL unbuilt)
if [ $# -gt 0 ]; then [ -f "$DLL" ] || dotnet build -c Release -v q -nologo "$DIR/SqlServer.csproj" >/dev/null; dotnet "$DLL" "$@"; fi

#!/bin/bash
# Starts the SQL Server stand-in (and PostgreSQL) and then the Fiscal API stand-in (HTTP on 127.0.0.1); safe to run again
# when they are up. Arguments key=value override its settings (FiscalApi.settings) when it starts.
set -e
DIR="$(cd "$(dirname "$0")" && pwd)"
setting() { grep -E "^$1=" "$DIR/FiscalApi.settings" | head -1 | cut -d= -f2-; }
PORT="$(setting port)"; LISTEN="$(setting listen)"
bash "$DIR/../SqlServer/start.sh"

DLL="$DIR/bin/Release/net10.0/FiscalApi.dll"
listening() { (exec 3<>"/dev/tcp/$LISTEN/$PORT") 2>/dev/null; }
if listening; then echo "Fiscal API stand-in already listening on $LISTEN:$PORT"
else
  dotnet build -c Release -v q -nologo "$DIR/FiscalApi.csproj" >/dev/null
  # the descriptors above 2 (a caller's flock on the tests' lock, for one) stay with the caller
  nohup dotnet "$DLL" "$@" > "${FISCALAPI_LOG:-/tmp/fiscalapi-standin.log}" 2>&1 3>&- 4>&- 5>&- 6>&- 7>&- 8>&- 9>&- &
  for i in $(seq 60); do listening && break; sleep 0.5; done
  listening || { echo "Fiscal API stand-in did not start; see ${FISCALAPI_LOG:-/tmp/fiscalapi-standin.log}" >&2; exit 1; }
  echo "Fiscal API stand-in listening on $LISTEN:$PORT (pid $!)"
fi

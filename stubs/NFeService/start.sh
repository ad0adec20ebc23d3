#!/bin/bash
# Starts the NFe service stand-in (IxviniaServicoNFe, SOAP on 127.0.0.1:8095); safe to run again when it is up.
set -e
DIR="$(cd "$(dirname "$0")" && pwd)"
LISTEN=127.0.0.1; PORT="${NFESERVICE_PORT:-8095}"
listening() { (exec 3<>"/dev/tcp/$LISTEN/$PORT") 2>/dev/null; }
if listening; then echo "NFe service stand-in already listening on $LISTEN:$PORT"; exit 0; fi
dotnet build -c Release -v q -nologo "$DIR/NFeService.csproj" >/dev/null
# the service keeps none of the caller's open files (e.g. the lock of `flock ... make test`)
( for fd in $(ls /proc/$BASHPID/fd); do [ "$fd" -le 2 ] || eval "exec $fd>&-"; done
  exec nohup dotnet "$DIR/bin/Release/net10.0/NFeService.dll" "http://$LISTEN:$PORT/" > "${NFESERVICE_LOG:-/tmp/nfeservice-standin.log}" 2>&1 ) &
for i in $(seq 60); do listening && break; sleep 0.5; done
listening || { echo "NFe service stand-in did not start; see ${NFESERVICE_LOG:-/tmp/nfeservice-standin.log}" >&2; exit 1; }
echo "NFe service stand-in listening on $LISTEN:$PORT (pid $!)"

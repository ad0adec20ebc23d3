#!/bin/bash
# Starts the CEP web service stand-in (what WebApi/GetCep calls; addresses from ceps.txt) on 127.0.0.1:8096, the
# address the site's Web.config (EnderecoWebApiCep) names; safe to run again when it is up.
set -e
DIR="$(cd "$(dirname "$0")" && pwd)"
LISTEN=127.0.0.1; PORT=8096
listening() { (exec 3<>"/dev/tcp/$LISTEN/$PORT") 2>/dev/null; }
if listening; then echo "CEP stand-in already listening on $LISTEN:$PORT"; exit 0; fi
dotnet build -c Release -v q -nologo "$DIR/Cep.csproj" >/dev/null
# the service keeps none of the caller's open files (e.g. the lock of `flock ... make test`)
( for fd in $(ls /proc/$BASHPID/fd); do [ "$fd" -le 2 ] || eval "exec $fd>&-"; done
  exec nohup dotnet "$DIR/bin/Release/net10.0/Cep.dll" "http://$LISTEN:$PORT/" "$DIR/ceps.txt" > "${CEP_LOG:-/tmp/cep-standin.log}" 2>&1 ) &
for i in $(seq 60); do listening && break; sleep 0.5; done
listening || { echo "CEP stand-in did not start; see ${CEP_LOG:-/tmp/cep-standin.log}" >&2; exit 1; }
echo "CEP stand-in listening on $LISTEN:$PORT"

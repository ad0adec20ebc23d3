#!/bin/bash
# Stand-in for the update server of the system update (ServiceAtualizacao; Web.config EnderecoAtualizacaoHttp points at it):
# starts Debian's nginx listing stubs/UpdateServer/updates on 127.0.0.1:8097; safe to run again; "start.sh stop" stops it.
set -e
DIR="$(cd "$(dirname "$0")" && pwd)"
LISTEN=127.0.0.1; PORT=8097; RUN=/tmp/frameworkmvc-update
listening() { (exec 3<>"/dev/tcp/$LISTEN/$PORT") 2>/dev/null; }
mkdir -p "$RUN"
if [ "$1" = stop ]; then
  [ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null || true
  exit 0
fi
if ! listening; then
  sed -e "s|@LISTEN@|$LISTEN|g" -e "s|@PORT@|$PORT|g" -e "s|@DIR@|$DIR|g" -e "s|@RUN@|$RUN|g" "$DIR/nginx.conf" > "$RUN/nginx.conf"
  nginx -c "$RUN/nginx.conf" 3>&- 4>&- 5>&- 6>&- 7>&- 8>&- 9>&-
  for i in $(seq 20); do listening && break; sleep 0.5; done
fi
listening || { echo "the update server did not start; see $RUN" >&2; exit 1; }
echo "update server on http://$LISTEN:$PORT/updates/"

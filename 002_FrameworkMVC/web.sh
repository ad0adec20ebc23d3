#!/bin/bash
# Starts the FrameworkMVC site on this machine: fastcgi-mono-server4 (the ASP.NET host) and nginx in front of it,
# with the ports of web.settings; safe to run again (a server already listening is left as it is).
# "web.sh stop" stops both. Logs and pid files are in /tmp/frameworkmvc-web.
set -e
SITE="$(cd "$(dirname "$0")" && pwd)"
RUN=/tmp/frameworkmvc-web
setting() { grep -E "^$1=" "$SITE/web.settings" | head -1 | cut -d= -f2-; }
LISTEN="$(setting listen)"; NGINX_PORT="$(setting nginx_port)"; FASTCGI_PORT="$(setting fastcgi_port)"
listening() { (exec 3<>"/dev/tcp/$LISTEN/$1") 2>/dev/null; }
mkdir -p "$RUN"
if [ "$1" = stop ]; then
  [ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null || true
  [ -f "$RUN/fastcgi.pid" ] && kill "$(cat "$RUN/fastcgi.pid")" 2>/dev/null || true
  for i in $(seq 20); do listening "$NGINX_PORT" || listening "$FASTCGI_PORT" || break; sleep 0.5; done
  exit 0
fi
# a build after the start (bin/ changed) restarts the ASP.NET host, which then stops: start it again
if [ -f "$RUN/fastcgi.pid" ] && [ "$SITE/bin/FrameworkMVC.dll" -nt "$RUN/fastcgi.pid" ]; then
  kill "$(cat "$RUN/fastcgi.pid")" 2>/dev/null || true
  for i in $(seq 20); do listening "$FASTCGI_PORT" || break; sleep 0.5; done
fi
if ! listening "$FASTCGI_PORT"; then
  cd "$SITE"
  # LD_LIBRARY_PATH: the native stand-ins the code loads by DllImport are in bin/ (assemblies run from a shadow copy)
  LD_LIBRARY_PATH="$SITE/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" MONO_IOMAP=all LANG=pt_BR.UTF-8 nohup fastcgi-mono-server4 /applications=/:"$SITE"/ /socket=tcp:"$LISTEN":"$FASTCGI_PORT" \
    > "$RUN/fastcgi.log" 2>&1 3>&- 4>&- 5>&- 6>&- 7>&- 8>&- 9>&- &
  echo $! > "$RUN/fastcgi.pid"
  for i in $(seq 60); do listening "$FASTCGI_PORT" && break; sleep 0.5; done
fi
if ! listening "$NGINX_PORT"; then
  sed -e "s|@LISTEN@|$LISTEN|g" -e "s|@NGINX_PORT@|$NGINX_PORT|g" -e "s|@FASTCGI_PORT@|$FASTCGI_PORT|g" \
      -e "s|@SITE@|$SITE|g" -e "s|@RUN@|$RUN|g" "$SITE/nginx.conf" > "$RUN/nginx.conf"
  nginx -c "$RUN/nginx.conf" 3>&- 4>&- 5>&- 6>&- 7>&- 8>&- 9>&-
  for i in $(seq 20); do listening "$NGINX_PORT" && break; sleep 0.5; done
fi
listening "$NGINX_PORT" || { echo "the site did not start; see $RUN" >&2; exit 1; }
echo "FrameworkMVC site on http://$LISTEN:$NGINX_PORT/ (fastcgi-mono-server4 on $LISTEN:$FASTCGI_PORT)"

#!/bin/bash
# Starts the mail server stand-in: Debian's aiosmtpd (package python3-aiosmtpd) on 127.0.0.1:2525, in place of the SMTP
# servers that ComandoServer/EnviarEmail and EnviarEmailComando send to. It stores each message it receives as one file
# in the Maildir folder of Smtp.settings (pasta/new). Safe to run again when it is up.
set -e
DIR="$(cd "$(dirname "$0")" && pwd)"
setting() { grep -E "^$1=" "$DIR/Smtp.settings" | head -1 | cut -d= -f2-; }
LISTEN="$(setting listen)"; PORT="$(setting port)"; PASTA="$(setting pasta)"
listening() { (exec 3<>"/dev/tcp/$LISTEN/$PORT") 2>/dev/null; }
if listening; then echo "mail server stand-in already listening on $LISTEN:$PORT"; exit 0; fi
/usr/bin/python3 -c 'import aiosmtpd' 2>/dev/null || { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq python3-aiosmtpd >/dev/null; }
mkdir -p "$PASTA/new" "$PASTA/cur" "$PASTA/tmp"
# the server keeps none of the caller's open files (e.g. the lock of `flock ... make test`)
( for fd in $(ls /proc/$BASHPID/fd); do [ "$fd" -le 2 ] || eval "exec $fd>&-"; done
  exec nohup /usr/bin/python3 -m aiosmtpd -n -l "$LISTEN:$PORT" -c aiosmtpd.handlers.Mailbox "$PASTA" > "${SMTP_LOG:-/tmp/smtp-standin.log}" 2>&1 ) &
for i in $(seq 40); do listening && break; sleep 0.5; done
listening || { echo "mail server stand-in did not start; see ${SMTP_LOG:-/tmp/smtp-standin.log}" >&2; exit 1; }
echo "mail server stand-in listening on $LISTEN:$PORT (messages in $PASTA/new)"

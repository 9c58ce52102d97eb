#!/usr/bin/env bash
# Installs and starts, on 127.0.0.1, the servers the service talks to (see App.config):
#   MariaDB on 3306 (database bugtracker_support from src/schema.sql, user billing/billing),
#   the SMTP server on 2525 (each mail received is a file in /tmp/billing-mail/maildir/new),
#   and on 8088 the stand-in for the billing web application: python3 -m http.server over stubs/billing-web.
# A server that already answers on its port is left as it is.
set -e
cd "$(dirname "$0")"
RUN=/tmp/billing-mail
up() { (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null; }
wait_up() { for i in $(seq 60); do up $1 && return; sleep 1; done; echo "nothing answers on port $1" >&2; exit 1; }

PKGS="mono-complete mono-4.0-service mariadb-server python3-aiosmtpd"
if ! dpkg -s $PKGS >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $PKGS >/dev/null
fi
mkdir -p $RUN

if ! up 3306; then
  [ -d $RUN/db ] || mariadb-install-db --no-defaults --user=root --datadir=$RUN/db >/dev/null
  setsid mariadbd --no-defaults --user=root --datadir=$RUN/db --socket=$RUN/db.sock --bind-address=127.0.0.1 --port=3306 \
    --lower-case-table-names=1 --skip-name-resolve </dev/null >$RUN/db.log 2>&1 &
  wait_up 3306
fi
mariadb --no-defaults --socket=$RUN/db.sock -uroot < src/schema.sql
mariadb --no-defaults --socket=$RUN/db.sock -uroot -e \
  "CREATE USER IF NOT EXISTS 'billing'@'%' IDENTIFIED BY 'billing'; GRANT ALL ON bugtracker_support.* TO 'billing'@'%';"

up 2525 || { setsid /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox $RUN/maildir </dev/null >$RUN/smtp.log 2>&1 & }
up 8088 || { setsid /usr/bin/python3 -m http.server 8088 --bind 127.0.0.1 --directory stubs/billing-web </dev/null >$RUN/web.log 2>&1 & }
wait_up 2525
wait_up 8088

#!/bin/sh
# Starts Dovecot (Debian's dovecot-imapd) as the IMAP server of the mail module: 127.0.0.1:${DOVECOT_PORT:-1143}, plain
# password sign-in without TLS, test user "obrivia" (password "obrivia", the seeded admin's mail account) with a Maildir of a few test mails.
# Idempotent: installs the package when missing, stops a running instance and recreates the mailbox.
set -e
D=${DOVECOT_DIR:-/tmp/obrivia-dovecot}
PORT=${DOVECOT_PORT:-1143}
command -v dovecot >/dev/null || { apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y dovecot-imapd; }
if [ -f $D/run/master.pid ]; then P=$(cat $D/run/master.pid); kill $P 2>/dev/null || true; while kill -0 $P 2>/dev/null; do sleep 0.2; done; fi
rm -rf $D && mkdir -p $D/run $D/home/obrivia
cat > $D/dovecot.conf <<CONF
protocols = imap
listen = 127.0.0.1
base_dir = $D/run
state_dir = $D/run
log_path = $D/dovecot.log
ssl = no
disable_plaintext_auth = no
auth_mechanisms = plain login
first_valid_uid = 1
mail_location = maildir:~/Maildir
passdb {
  driver = passwd-file
  args = scheme=PLAIN username_format=%u $D/users
}
userdb {
  driver = static
  args = uid=dovecot gid=dovecot home=$D/home/%u
}
service imap-login {
  inet_listener imap {
    port = $PORT
  }
  inet_listener imaps {
    port = 0
  }
}
CONF
echo 'obrivia:{PLAIN}obrivia' > $D/users
M=$D/home/obrivia/Maildir
mkdir -p $M/cur $M/new $M/tmp $M/.Archive/cur $M/.Archive/new $M/.Archive/tmp
mail() { printf 'From: %s\nTo: obrivia@obrivia.local\nSubject: %s\nDate: %s\nMessage-ID: <%s@obrivia.local>\nContent-Type: text/plain; charset=utf-8\n\n%s\n' "$2" "$3" "$4" "$1" "$5" > "$6"; }
mail m1 'Acme <info@acme.example>' 'Invoice 1001' 'Sat, 10 Jan 2026 09:00:00 +0000' 'Please find invoice 1001 attached.' "$M/cur/1000000001.m1.obrivia:2,S"
mail m2 'Globex <hello@globex.example>' 'Meeting next week' 'Sun, 15 Feb 2026 10:30:00 +0000' 'Can we meet on Tuesday about the new order?' "$M/new/1000000002.m2.obrivia"
mail m3 'Acme <info@acme.example>' 'Order confirmation' 'Sun, 01 Mar 2026 16:00:00 +0000' 'Your order 2002 is confirmed.' "$M/new/1000000003.m3.obrivia"
mail m4 'Initech <sales@initech.example>' 'Old quote' 'Mon, 01 Dec 2025 08:00:00 +0000' 'The quote of last year.' "$M/.Archive/cur/1000000004.m4.obrivia:2,S"
chown -R dovecot:dovecot $D/home
dovecot -c $D/dovecot.conf
while [ ! -f $D/run/master.pid ]; do sleep 0.2; done

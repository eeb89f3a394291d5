#!/bin/bash
# Starts the stand-ins for this machine's missing hosts, on 127.0.0.1:
#   domain controllers of test.local -> OpenLDAP slapd on ldap://127.0.0.1:3890 (stubs/ldap)
#   mail server                      -> aiosmtpd on 127.0.0.1:2525, mail kept as files (stubs/smtp)
#   mail servers' shell and audit log -> a folder, $RUN/exchange, copied from stubs/exchange-data
#   Group Policy management          -> GPOs as folders of files in $RUN/gpo, seeded from stubs/gpo
# May be run twice: a server whose port already answers is left alone.
# Runtime data goes to $SECURITY_STUBS_DIR (default /tmp/security-stubs), never into the repo.
set -u
HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
RUN="${SECURITY_STUBS_DIR:-/tmp/security-stubs}"
MAIL_DIR="${SECURITY_MAIL_DIR:-$RUN/mail}"
LDAP_PORT=3890
SMTP_PORT=2525

answers() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

mkdir -p "$RUN/ldap"

# The GPO store keeps what the program wrote into it; a domain folder missing there is copied from the seed.
for seed in "$HERE"/gpo/*/; do
	domain="$(basename "$seed")"
	[ -d "$RUN/gpo/$domain" ] || { mkdir -p "$RUN/gpo" && cp -r "$seed" "$RUN/gpo/$domain"; }
done

if answers $LDAP_PORT; then
	echo "ldap: already answering on 127.0.0.1:$LDAP_PORT"
else
	# A fresh start loads the seed anew, so the directory always begins in a known state.
	rm -rf "$RUN/ldap/db" && mkdir -p "$RUN/ldap/db"
	sed "s|@RUN@|$RUN/ldap|g" "$HERE/ldap/slapd.conf" > "$RUN/ldap/slapd.conf"
	if ! /usr/sbin/slapadd -q -f "$RUN/ldap/slapd.conf" -l "$HERE/ldap/seed.ldif" >"$RUN/ldap/slapadd.log" 2>&1; then
		echo "ldap: loading seed failed, see $RUN/ldap/slapadd.log" >&2
		exit 1
	fi
	/usr/sbin/slapd -f "$RUN/ldap/slapd.conf" -h "ldap://127.0.0.1:$LDAP_PORT/" >"$RUN/ldap/slapd.log" 2>&1
fi

if answers $SMTP_PORT; then
	echo "smtp: already answering on 127.0.0.1:$SMTP_PORT"
	[ -s "$RUN/smtp.maildir" ] && MAIL_DIR="$(cat "$RUN/smtp.maildir")"
else
	echo "$MAIL_DIR" > "$RUN/smtp.maildir"
	SECURITY_MAIL_DIR="$MAIL_DIR" setsid nohup /usr/bin/python3 "$HERE/smtp/server.py" 127.0.0.1 $SMTP_PORT \
		>"$RUN/smtp.log" 2>&1 </dev/null &
	echo $! > "$RUN/smtp.pid"
fi

# The mail servers' management shell stand-in (stubs/Exchange/EcrPowerShell.cs) reads this folder.
[ -d "$RUN/exchange" ] || cp -r "$HERE/exchange-data" "$RUN/exchange"

for i in $(seq 1 30); do
	answers $LDAP_PORT && answers $SMTP_PORT && break
	sleep 0.5
done
ok=0
answers $LDAP_PORT || { echo "ldap: not answering on 127.0.0.1:$LDAP_PORT, see $RUN/ldap/slapd.log" >&2; ok=1; }
answers $SMTP_PORT || { echo "smtp: not answering on 127.0.0.1:$SMTP_PORT, see $RUN/smtp.log" >&2; ok=1; }
[ $ok = 0 ] || exit 1
echo "ldap: ldap://127.0.0.1:$LDAP_PORT base dc=test,dc=local (bind cn=admin,dc=test,dc=local / secret, anonymous reads)"
echo "smtp: 127.0.0.1:$SMTP_PORT, mail lands in $MAIL_DIR"
echo "gpo: GPO folders in $RUN/gpo"

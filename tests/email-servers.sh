#!/usr/bin/env bash
# Starts the mail servers of the email jobs on loopback, under the name mail.corp.example the
# agent knows for corp.example (an /etc/hosts line is appended when missing): dovecot serves
# POP3 on 110 and IMAP on 143 for the mailbox printer@corp.example (password "secret"), and an
# SMTP server on 25 (python3-aiosmtpd) delivers each message into the Maildir of each recipient
# under $D/mail/<address>/Maildir, so mail sent to the printer reaches dovecot and the agent's
# replies can be read there. Run as root (ports below 1024, /etc/hosts); a second run starts
# both afresh with empty mailboxes. Needs dovecot-pop3d, dovecot-imapd and python3-aiosmtpd.
set -euo pipefail
D=/tmp/email-servers
grep -q '[[:space:]]mail\.corp\.example\b' /etc/hosts || echo "127.0.0.1 mail.corp.example" >> /etc/hosts
if [ -f $D/dovecot.conf ]; then dovecot -c $D/dovecot.conf stop 2>/dev/null || true; fi
if [ -f $D/smtp.pid ]; then kill "$(cat $D/smtp.pid)" 2>/dev/null || true; fi
for _ in $(seq 50); do ss -ltn | grep -qE '127\.0\.0\.1:(25|110|143)\b' || break; sleep 0.1; done
rm -rf $D
mkdir -p $D/run $D/mail/printer@corp.example/Maildir/{new,cur,tmp}
chown -R mail:mail $D/mail
echo 'printer@corp.example:{PLAIN}secret' > $D/users
# first_valid_uid = 8: the mail processes run as user mail (uid 8 on Debian).
cat > $D/dovecot.conf <<EOF
protocols = pop3 imap
listen = 127.0.0.1
base_dir = $D/run
log_path = $D/dovecot.log
ssl = no
disable_plaintext_auth = no
auth_mechanisms = plain login
first_valid_uid = 8
mail_location = maildir:$D/mail/%u/Maildir
pop3_uidl_format = %08Xu%08Xv
passdb {
  driver = passwd-file
  args = scheme=PLAIN username_format=%u $D/users
}
userdb {
  driver = static
  args = uid=mail gid=mail home=$D/mail/%u
}
service imap-login {
  inet_listener imap {
    port = 143
  }
  inet_listener imaps {
    port = 0
  }
}
service pop3-login {
  inet_listener pop3 {
    port = 110
  }
  inet_listener pop3s {
    port = 0
  }
}
EOF
dovecot -c $D/dovecot.conf < /dev/null > /dev/null 2>&1
cat > $D/maildrop.py <<'EOF'
import mailbox, os, subprocess

class Deliver:
    """aiosmtpd handler: adds each message to <root>/<recipient>/Maildir, owned by mail."""
    def __init__(self, root):
        self.root = root

    @classmethod
    def from_cli(cls, parser, root):
        return cls(root)

    async def handle_DATA(self, server, session, envelope):
        for rcpt in envelope.rcpt_tos:
            os.makedirs(os.path.join(self.root, rcpt.lower()), exist_ok=True)
            mailbox.Maildir(os.path.join(self.root, rcpt.lower(), 'Maildir')).add(envelope.original_content)
        subprocess.run(['chown', '-R', 'mail:mail', self.root], check=True)
        return '250 OK'
EOF
PYTHONPATH=$D setsid /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:25 -c maildrop.Deliver $D/mail \
    > $D/smtp.log 2>&1 < /dev/null &
echo $! > $D/smtp.pid
for _ in $(seq 50); do
    [ "$(ss -ltn | grep -cE '127\.0\.0\.1:(25|110|143)\b')" = 3 ] && exit 0
    sleep 0.1
done
echo "email-servers: the servers did not start (see $D/dovecot.log, $D/smtp.log)" >&2
exit 1

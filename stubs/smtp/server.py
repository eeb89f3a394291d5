"""Stands in for the mail server (SMTP) that reports, test mails and alert mails go to.

Plain SMTP without AUTH on 127.0.0.1:2525 (aiosmtpd from Debian's python3-aiosmtpd).
Each message is kept as a .eml file (raw content with X-Mail-From / X-Rcpt-To added
at its top) in SECURITY_MAIL_DIR (default /tmp/security-stubs/mail).
Run with /usr/bin/python3: python3 server.py [host] [port]
"""
import os
import sys
import time

from aiosmtpd.controller import Controller


class FileHandler:
	def __init__(self, folder):
		self.folder = folder
		self.count = 0

	async def handle_DATA(self, server, session, envelope):
		os.makedirs(self.folder, exist_ok=True)
		self.count += 1
		name = "%s-%d-%04d.eml" % (time.strftime("%Y%m%d-%H%M%S"), os.getpid(), self.count)
		head = "X-Mail-From: %s\r\nX-Rcpt-To: %s\r\n" % (envelope.mail_from, ", ".join(envelope.rcpt_tos))
		content = envelope.original_content or envelope.content
		if isinstance(content, str):
			content = content.encode("utf-8")
		tmp = os.path.join(self.folder, "." + name + ".tmp")
		with open(tmp, "wb") as f:
			f.write(head.encode("utf-8") + content)
		os.replace(tmp, os.path.join(self.folder, name))
		return "250 Message accepted for delivery"


def main():
	host = sys.argv[1] if len(sys.argv) > 1 else "127.0.0.1"
	port = int(sys.argv[2]) if len(sys.argv) > 2 else 2525
	folder = os.environ.get("SECURITY_MAIL_DIR", "/tmp/security-stubs/mail")
	os.makedirs(folder, exist_ok=True)
	controller = Controller(FileHandler(folder), hostname=host, port=port)
	controller.start()
	print("smtp stand-in on %s:%d, mail goes to %s" % (host, port, folder), flush=True)
	try:
		while True:
			time.sleep(3600)
	finally:
		controller.stop()


if __name__ == "__main__":
	main()

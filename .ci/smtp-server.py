#!/usr/bin/python3
# SMTP server for the tests: Debian's aiosmtpd with its Mailbox handler on 127.0.0.1:2525, keeping
# each message in the maildir given as the argument. Mono's SmtpClient sends HTML bodies as 7bit
# lines longer than RFC 5321's 1000 characters, so aiosmtpd's line limit is raised.
import sys
import aiosmtpd.smtp
from aiosmtpd.main import main

aiosmtpd.smtp.SMTP.line_length_limit = 1 << 20
sys.argv = [sys.argv[0], "-n", "-l", "127.0.0.1:2525", "-c", "aiosmtpd.handlers.Mailbox", sys.argv[1]]
main()

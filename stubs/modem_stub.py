#!/usr/bin/env python3
"""Stand-in for a GSM modem (text-mode AT commands) on a raw pseudo-terminal.

It answers what 001_ATModemDriver (MainFSM) sends: set-up (ATE, AT!BAND, AT+CPIN, AT+CREG, ATI,
AT+CGSN, AT+CIMI, AT+CGMR, AT+CPMS, AT+CMGF, AT+CRC, AT+CNMI, AT+CSMP), polling (AT+CREG?, AT+CSQ,
AT!GETBAND?, AT+CPMS?, AT+COPS?), sending (AT+CMGS with the '> ' prompt, text ended by Ctrl-Z,
+CMGS: <mr>), reading (AT+CMGR, AT+CMGD) and a +CDS delivery report per sent SMS.

The first stdout line is the pty path. Each sent SMS is printed as "SENT <mr> <number> <text>",
each delivery report as "DELIVERED <mr> <number>". A line "SMS <number> <text>" on stdin stores
an incoming SMS in the SIM and announces it with +CMTI.

    python3 stubs/modem_stub.py
"""
import os
import pty
import select
import sys
import time
import tty

SLOTS = 20
BANDS = {"0": "All bands", "1": "Europe 3G", "2": "North America 3G", "3": "Europe 2G",
         "4": "North America 2G", "5": "GSM ALL"}


class Modem:
    def __init__(self, fd):
        self.fd = fd
        self.band = "0"
        self.sim = {}              # index -> [status, sender, timestamp, text, announced]
        self.next_mr = 1
        self.reports = []          # [due, mr, number]
        self.text_to = None        # number while the '> ' prompt is open
        self.buf = b""

    def write(self, s):
        os.write(self.fd, s.encode("latin-1"))

    def lines(self, *lines):
        self.write("".join("\r\n" + l + "\r\n" for l in lines))

    def ok(self, *lines):
        self.lines(*(lines + ("OK",)))

    def feed(self, data):
        self.buf += data
        while self.buf:
            if self.text_to is not None:
                i = self.buf.find(b"\x1a")
                if i < 0:
                    return
                text, self.buf = self.buf[:i], self.buf[i + 1:]
                self.end_text(text.decode("latin-1"))
                continue
            i = self.buf.find(b"\r")
            if i < 0:
                return
            line, self.buf = self.buf[:i], self.buf[i + 1:]
            line = line.decode("latin-1").strip("\n\0\x1a ")
            if line:
                self.command(line)

    def command(self, line):
        c = "".join(line.split())
        u = c.upper()
        if u == "ATE0" or u.startswith(("AT+CREG=", "AT+CMGF=", "AT+CRC=", "AT+CNMI=", "AT+CSMP=")):
            self.ok()
        elif u == "ATI":
            self.ok("Telit GE864-QUAD")
        elif u.startswith("AT!BAND="):
            self.band = c[8:] or "0"
            self.ok()
        elif u == "AT!GETBAND?":
            self.ok("!GETBAND: %02d, %s" % (int(self.band) if self.band.isdigit() else 0,
                                             BANDS.get(self.band, "Custom")))
        elif u == "AT+CPIN?":
            self.ok("+CPIN: READY")
        elif u == "AT+CREG?":
            self.ok("+CREG: 1,1")
        elif u == "AT+COPS?":
            self.ok('+COPS: 0,2,"22801"')
        elif u == "AT+CSQ":
            self.ok("+CSQ: 17,99")
        elif u == "AT+CGSN":
            self.ok("356938035643809")
        elif u == "AT+CIMI":
            self.ok("228012345678901")
        elif u == "AT+CGMR":
            self.ok("07.02.504")
        elif u == "AT+CPMS?":
            n = len(self.sim)
            self.ok('+CPMS: "SM",%d,%d,"SM",%d,%d,"SM",%d,%d' % (n, SLOTS, n, SLOTS, n, SLOTS))
        elif u.startswith("AT+CPMS="):
            n = len(self.sim)
            self.ok("+CPMS: %d,%d,%d,%d,%d,%d" % (n, SLOTS, n, SLOTS, n, SLOTS))
        elif u.startswith("AT+CMGS="):
            self.text_to = c[8:].split(",")[0].strip('"')
            self.write("\r\n> ")
        elif u.startswith("AT+CMGR="):
            msg = self.sim.get(int(c[8:]))
            if msg is None:
                self.lines("+CMS ERROR: 321")
            else:
                self.write('\r\n+CMGR: "%s","%s",,"%s"\r\n%s\r\n\r\nOK\r\n' % tuple(msg[:4]))
                msg[4] = True
                msg[0] = "REC READ"
        elif u.startswith("AT+CMGD="):
            self.sim.pop(int(c[8:]), None)
            self.ok()
        else:
            self.lines("ERROR")

    def end_text(self, text):
        number, self.text_to = self.text_to, None
        mr, self.next_mr = self.next_mr, self.next_mr % 255 + 1
        print("SENT %d %s %s" % (mr, number, text), flush=True)
        self.ok("+CMGS: %d" % mr)
        self.reports.append([time.time() + 1.0, mr, number])

    def tick(self):
        if self.text_to is not None:
            return
        for i, msg in self.sim.items():
            if not msg[4]:
                msg[4] = True
                self.lines('+CMTI: "SM",%d' % i)
        for rep in [r for r in self.reports if r[0] <= time.time()]:
            self.reports.remove(rep)
            stamp = time.strftime("%y/%m/%d,%H:%M:%S+00")
            self.lines('+CDS: 6,%d,"%s",%d,"%s","%s",0'
                       % (rep[1], rep[2], 145 if rep[2].startswith("+") else 129, stamp, stamp))
            print("DELIVERED %d %s" % (rep[1], rep[2]), flush=True)

    def incoming(self, line):
        parts = line.strip().split(" ", 2)
        if len(parts) < 2 or parts[0] != "SMS":
            return
        free = [i for i in range(1, SLOTS + 1) if i not in self.sim]
        if not free:
            print("FULL", flush=True)
            return
        self.sim[free[0]] = ["REC UNREAD", parts[1], time.strftime("%y/%m/%d,%H:%M:%S+00"),
                             parts[2] if len(parts) > 2 else "", False]


def main():
    master, slave = pty.openpty()
    tty.setraw(slave)
    print(os.ttyname(slave), flush=True)
    modem = Modem(master)
    inputs = [master, sys.stdin]
    while True:
        ready, _, _ = select.select(inputs, [], [], 0.1)
        if master in ready:
            modem.feed(os.read(master, 4096))
        if sys.stdin in ready:
            line = sys.stdin.readline()
            if line:
                modem.incoming(line)
            else:
                inputs.remove(sys.stdin)
        modem.tick()


if __name__ == "__main__":
    main()

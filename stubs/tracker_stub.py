#!/usr/bin/env python3
"""Stand-in for a Velmefen/Picotrack GPS tracker on its serial trace port (raw pseudo-terminal).

It speaks what 007_SerialDeviceDetection, 004's SerialDeviceSetup and 002's VelmefenSerialProtocol
and PicoTrac2StatusProtocol read: a "D:MAIN" trace line every few tenths of a second; on
TRACE=getcfg the model line, CIMEI=<imei> and status lines (GSM Firmware, RTC, Vbatt, pos fix),
then the Vbatt line again every second while tracing;
CONFIG=, IPCONFIG= and AREA=<n> read requests answered as RESPONSE:... lines from the values it holds; writes (CONFIG=<csv>, positional, an empty field leaves a value unchanged)
stored and echoed as RESPONSE:... with the values it then holds.

The first stdout line is the pty path; each command received is printed as "CMD <line>".

    python3 stubs/tracker_stub.py [--imei 15digits]
"""
import argparse
import os
import pty
import select
import sys
import time
import tty

# Positional from the set's first CID: CONFIG from phoneWelvoVia (0x01000001) to
# eventMinSpeedDirChg (0x0100001D), IPCONFIG from comServerAdress to comIPMode, AREA from
# AreaIdentifier (flags, centre longitude, centre latitude in microdegrees, half sides B and A).
# eventLogCtrlMask is 12 characters, sysOpmode 8 (power mode as a hex digit first, acknowledge last).
CONFIG = ("+41791234567,,+41797654321,+41790000000,60,500,220000000000,10000001,65535,0,0,0,0,0,0,0,0,"
          "1,3600,,300,1000,3,120,,,,30,10")
IPCONFIG = "localhost,2304,gprs.swisscom.ch,,,60,30,600,,,,,1"
MODEL = "SW-V: pit2 1.00 180809"
AREA = {1: "1,5,8541694,47376887,500,500"}


class Tracker:
    def __init__(self, fd, args):
        self.fd = fd
        self.imei = args.imei
        self.sets = {"CONFIG": CONFIG.split(","), "IPCONFIG": IPCONFIG.split(",")}
        self.areas = {n: v.split(",") for n, v in AREA.items()}
        self.start = time.time()
        self.next_main = self.start
        self.next_battery = None
        self.buf = b""

    def line(self, text):
        try:
            os.write(self.fd, (text + "\r\n").encode("latin-1"))
        except BlockingIOError:
            pass    # nobody reads the port: like a serial line, the output is lost

    def feed(self, data):
        self.buf += data.replace(b"\n", b"\r")
        while b"\r" in self.buf:
            raw, self.buf = self.buf.split(b"\r", 1)
            cmd = raw.decode("latin-1").strip()
            if cmd:
                print("CMD " + cmd, flush=True)
                self.command(cmd)

    def command(self, cmd):
        key, _, value = cmd.partition("=")
        key = key.strip().upper()
        if cmd.upper() == "TRACE=GETCFG":
            self.line(MODEL)
            self.line("CIMEI=<%s>" % self.imei)
            self.line("GSM Firmware=<12.00.024>")
            self.line(time.strftime("RTC: %Y%m%d%H%M(local time = GMT+0)", time.gmtime()))
            self.line("Vbatt=%d" % (4100 - int(time.time() - self.start) // 60))
            self.line("pos fix 1 47376887 8541694")
            self.next_battery = time.time() + 1.0
        elif key in self.sets:
            self.store(self.sets[key], value)
            self.line("RESPONSE:%s=%s" % (key, ",".join(self.sets[key])))
        elif key == "AREA" and value.split(",")[0].isdigit():
            fields = value.split(",")
            n = int(fields[0])
            area = self.areas.setdefault(n, [str(n), "0", "0", "0", "0", "0"])
            self.store(area, ",".join(fields[1:]), 1)
            self.line("RESPONSE:AREA=%s" % ",".join(area))

    @staticmethod
    def store(values, csv, offset=0):
        # Fields map by position; an empty field leaves the held value as it is.
        if not csv:
            return
        for i, field in enumerate(csv.split(",")):
            if field != "" and offset + i < len(values):
                values[offset + i] = field

    def tick(self):
        now = time.time()
        if now >= self.next_main:
            self.next_main = now + 0.3
            self.line("D:MAIN %010d app state RUN" % int((now - self.start) * 1000))
        if self.next_battery is not None and now >= self.next_battery:
            self.next_battery = now + 1.0
            self.line("Vbatt=%d" % (4100 - int(now - self.start) // 60))


def main():
    p = argparse.ArgumentParser(description="serial tracker stand-in on a pseudo-terminal")
    p.add_argument("--imei", default="353270040112233")
    args = p.parse_args()

    master, slave = pty.openpty()
    tty.setraw(slave)
    os.set_blocking(master, False)
    print(os.ttyname(slave), flush=True)
    tracker = Tracker(master, args)
    while True:
        ready, _, _ = select.select([master], [], [], 0.05)
        if ready:
            tracker.feed(os.read(master, 4096))
        tracker.tick()


if __name__ == "__main__":
    main()

#!/usr/bin/env python3
"""Stand-in for a Telic tracker on TCP: connects to the server's device port, sends its init
sequence (PPPP<imei>|MCC|MNC|SW) and then position events (content type 3, ack requested), each
framed as [len][0][0][0] + 2-digit message ID + 2 hex digits code + 15-digit IMEI + payload + NUL.
Prints every frame it receives back (e.g. the ack, code 34); exits 0 when each position's own ack
(its message ID) came back, each within --wait seconds.

usage: telic_tcp_tracker.py HOST PORT IMEI [--positions N] [--wait S] [--sms]
  --sms  print the event as SMS text (no length prefix, no NUL) instead of connecting.
"""
import argparse
import socket
import sys
import time


def event_payload(n):
    """The 23 fields of an event: code, time, info, GPS time, lon, lat, fix, speed, course, sats,
    HDOP, VDOP, altitude, mileage, MCCMNC, DIN, DOUT, AIN x3, AOUT, motion time, accuracy."""
    stamp = time.strftime("%d%m%y%H%M%S", time.gmtime(time.time() - 60 + n))
    lon, lat = "%09d" % (8550000 + n * 100), "%09d" % (47370000 + n * 100)  # 6 decimals
    return ",".join(str(f) for f in [4, stamp, 0, stamp, lon, lat, 3, 12, 90, 7, 1, 2, 410,
                                      1000 + n, 22801, "00", "00", 0, 0, 0, 0, 0, 5])


def frame(msg_id, imei, payload, tcp=True):
    body = "%02d31%s%s" % (msg_id % 100, imei, payload)  # content 3 = event, motivation 1 = ack request
    if not tcp:
        return body
    return bytes([len(body), 0, 0, 0]) + body.encode("ascii") + b"\0"


def read_frame(s, buf):
    """The next frame's body from buf and the socket, and what follows it; None when no frame
    comes in time, b"" when the server closed the connection."""
    while len(buf) < 4 or len(buf) < 5 + buf[0]:
        try:
            data = s.recv(4096)
        except socket.timeout:
            return None, buf
        if not data:
            return b"", buf
        buf += data
    return buf[4:4 + buf[0]], buf[5 + buf[0]:]


def main():
    p = argparse.ArgumentParser()
    p.add_argument("host")
    p.add_argument("port", type=int)
    p.add_argument("imei")
    p.add_argument("--positions", type=int, default=1)
    p.add_argument("--wait", type=float, default=5.0)
    p.add_argument("--sms", action="store_true")
    a = p.parse_args()
    if a.sms:
        print(frame(1, a.imei, event_payload(0), tcp=False))
        return
    s = socket.create_connection((a.host, a.port), timeout=a.wait)
    s.sendall(("PPPP%s|228|01|1.00 stub" % a.imei).encode("ascii") + b"\0")
    answers, buf = 0, b""
    for n in range(a.positions):
        time.sleep(0.5)
        s.sendall(frame(n + 1, a.imei, event_payload(n)))
        msg_id = ("%02d" % ((n + 1) % 100)).encode("ascii")
        while True:
            body, buf = read_frame(s, buf)
            if not body:
                break
            print("received %r" % body, flush=True)
            if body[:2] == msg_id:
                answers += 1
                break
        if body is None:
            print("no answer", flush=True)
        elif body == b"":
            print("closed by server", flush=True)
            break
    s.close()
    sys.exit(0 if answers == a.positions else 1)


if __name__ == "__main__":
    main()

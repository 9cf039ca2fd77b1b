#!/usr/bin/env python3
"""Stands in for a tool on a serial port: a TeGen1 or TeGen2 transducer (binary frames) or an
EldaTor command board (ASCII lines), as TeGen1Transducer, TeGen2Transducer and EldaTorTransducer
in 004_TransducerLib talk to them. It plays the device end of a pseudo-terminal; the tool's memory
is the image file (read for every request, rewritten after every write).

  python3 serialdev.py --kind tegen1|tegen2|eldator --image FILE [--link /dev/ttyUSB_tsi0]
                       [--nak] [--bad-checksum] [--error-code N] [--skew N]

--link    symlink to the pty slave, so that Mono's SerialPort.GetPortNames lists it (needs root)
--nak     answer every TeGen frame with NAK (02 15 03), every EldaTor line with error 041
--bad-checksum  TeGen read answers carry a wrong frame checksum
--error-code    TeGen2 error code read (0x67) answers this code, low byte first (default 0)
--skew    TeGen2 measure mode: N stray bytes come before the first measurement frame
TeGen2 measure mode streams a frame 01 st tqH tqL anH anL ckH ckL every 5 ms; the torque counts
up from 32768 by one per frame, so a lost frame shows as a gap.
Prints "ready <pty path>" when it serves. Mono's SerialPort opens the pty only with ptyfix.so
preloaded.
"""
import argparse
import os
import pty
import select
import signal
import sys
import time
import tty

NAK = b"\x02\x15\x03"


def checksum(start, data):
    # From the command byte: per byte XOR, then rotate the 16-bit value left by one.
    v = start
    for b in data:
        v ^= b
        v = ((v << 1) | (v >> 15)) & 0xFFFF
    return v


def load(path):
    with open(path, "rb") as f:
        return bytearray(f.read())


def save(path, image):
    with open(path + ".tmp", "wb") as f:
        f.write(image)
    os.replace(path + ".tmp", path)


def tegen_frame(frame, args):
    """Answer to one complete frame STX cmd ... ckH ckL ETX."""
    cmd, body = frame[1], frame[2:-3]
    if args.nak or frame[-1] != 0x03 or checksum(cmd, body) != (frame[-3] << 8 | frame[-2]):
        return NAK
    if cmd == 0x6C:  # read: aH aL len
        addr, n = body[0] << 8 | body[1], body[2]
        image = load(args.image)
        if n > 24 or addr + n > len(image):
            return NAK
        data = bytes([n]) + image[addr:addr + n]
        ck = checksum(cmd, data) ^ (1 if args.bad_checksum else 0)
        return bytes([0x02, cmd]) + data + bytes([ck >> 8, ck & 0xFF, 0x03])
    if cmd == 0x73:  # write: aH aL len data
        addr, n = body[0] << 8 | body[1], body[2]
        image = load(args.image)
        if n > 24 or addr + n > len(image):
            return NAK
        image[addr:addr + n] = body[3:3 + n]
        save(args.image, image)
        return b"\x02\x73\x00\x03"
    if cmd == 0x70 and args.kind == "tegen2":  # parameter P V3..V0
        if body[0] == 0x01:  # shunt on/off: no answer
            return b""
        if body[0] in (0x00, 0x10):  # measure mode, baud rate
            if body[0] == 0x00:
                args.measuring, args.frame = body[4] == 1, 0
                args.stray = args.skew if args.measuring else 0
            ck = checksum(cmd, b"\x00")
            return bytes([0x02, 0x70, 0x00, ck >> 8, ck & 0xFF, 0x03])
    if cmd == 0x67 and args.kind == "tegen2":  # error code: len, 4 bytes low byte first
        data = bytes([4]) + args.error_code.to_bytes(4, "little")
        ck = checksum(cmd, data)
        return bytes([0x02, cmd]) + data + bytes([ck >> 8, ck & 0xFF, 0x03])
    return NAK


def measurement(args):
    """The next measurement frame; the stray bytes of --skew come first."""
    tq = (32768 + args.frame) & 0xFFFF
    args.frame += 1
    data = bytes([tq >> 8, tq & 0xFF, 0, 0])
    ck = checksum(0, data)
    frame = bytes([0x01, 0]) + data + bytes([ck >> 8, ck & 0xFF])
    stray, args.stray = bytes(args.stray), 0
    return stray + frame


def tegen(buf, args, send):
    while buf:
        if buf[0] != 0x02:
            del buf[0]
            continue
        if len(buf) < 5:
            return
        length = {0x67: 6, 0x6C: 8, 0x70: 10, 0x73: 8 + buf[4]}.get(buf[1])
        if length is None:  # unknown command: the rest cannot be framed
            send(NAK)
            buf.clear()
            return
        if len(buf) < length:
            return
        send(tegen_frame(bytes(buf[:length]), args))
        del buf[:length]


class EldaTor:
    """Registers 0x130+n (read) and 0x3A0+n (write) are word n of the 40-byte image, high byte
    first; word 15 is the device's checksum (register 0x1C9 too), kept as the sum of the others."""

    def __init__(self, args):
        self.args, self.selected, self.registers = args, 0, {}

    @staticmethod
    def word(reg):
        for base in (0x130, 0x3A0):
            if base <= reg < base + 20:
                return reg - base
        return 15 if reg == 0x1C9 else None

    def read(self, reg):
        n = self.word(reg)
        if n is None:
            return self.registers.get(reg, 0)
        image = load(self.args.image)
        return image[2 * n] << 8 | image[2 * n + 1]

    def write(self, reg, value):
        n = self.word(reg)
        if n is None or n == 15:
            self.registers[reg] = value
            return
        image = load(self.args.image)
        image[2 * n:2 * n + 2] = bytes([value >> 8, value & 0xFF])
        crc = sum(image[2 * i] << 8 | image[2 * i + 1] for i in range(20) if i != 15) & 0xFFFF
        image[30:32] = bytes([crc >> 8, crc & 0xFF])
        save(self.args.image, image)

    def line(self, text):
        if self.args.nak:
            return "\x15041"
        if text.startswith("IW_7800") and len(text) in (10, 14):
            reg = int(text[7:10], 16)
            if len(text) == 10:
                self.selected = reg
            else:
                self.write(reg, int(text[10:], 16))
        elif text == "IR_78002":
            return "\x06%04X" % self.read(self.selected)
        return "\x06"  # r, tso.., is_.., t1.., IWT..: board settings, accepted

    def __call__(self, buf, args, send):
        while b"\n" in buf:
            i = buf.index(b"\n")
            text = buf[:i].decode("ascii").strip("\r\0")
            del buf[:i + 1]
            send((self.line(text) + "\r\n").encode("ascii"))


def main():
    p = argparse.ArgumentParser()
    p.add_argument("--kind", required=True, choices=["tegen1", "tegen2", "eldator"])
    p.add_argument("--image", required=True)
    p.add_argument("--link")
    p.add_argument("--nak", action="store_true")
    p.add_argument("--bad-checksum", action="store_true")
    p.add_argument("--error-code", type=lambda v: int(v, 0), default=0)
    p.add_argument("--skew", type=int, default=0)
    args = p.parse_args()
    args.measuring = False

    master, slave = pty.openpty()
    tty.setraw(slave)  # the slave stays open here, so the master never sees a hang-up
    if args.link:
        if os.path.lexists(args.link):
            os.remove(args.link)
        os.symlink(os.ttyname(slave), args.link)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    handler = EldaTor(args) if args.kind == "eldator" else tegen
    buf, next_frame = bytearray(), 0
    print("ready", os.ttyname(slave), flush=True)
    try:
        while True:
            if select.select([master], [], [], 0.005 if args.measuring else None)[0]:
                buf += os.read(master, 4096)
                handler(buf, args, lambda reply: os.write(master, reply))
            if args.measuring and time.monotonic() >= next_frame:
                os.write(master, measurement(args))
                next_frame = time.monotonic() + 0.005
    finally:
        if args.link and os.path.islink(args.link):
            os.remove(args.link)


if __name__ == "__main__":
    main()

#!/usr/bin/env python3
"""Stands in for a TELDEVIA server as TeldeviaClient and TeldeviaToolMemoryAccess in
004_TransducerLib talk to it: JSON requests over TCP on 127.0.0.1, one JSON reply per request.
The tool behind it is the JSON image file, read for every request and rewritten after every
write, so a test may change it while the server runs (replace it whole, e.g. write + rename):

  {"eelib":   {"<chip>": {"<group>.<item>": {"type": "float|long|short|char|string", "data": "1.5"}}},
   "counter": {"<item>": 12},
   "timko":   {"<module>": {"<obj>": 0}},
   "sdo":     {"<koNo>": 0},
   "eeprom":  {"<chip>": "00FF..."},
   "servoFault": {"112": 0, "113": 0}}

  python3 teldevia.py --image FILE [--port 9900] [--refuse-login] [--split]

--port 0 takes a free port. Prints "listening <port>" when it serves. The log-in
({"dev": "log"}) answers a random key; every later request must carry the context derived from
it (TeldeviaAuthentication), else it is answered with status "error" and no data.
--refuse-login answers the log-in with status "refused" and no key.
--split sends every reply in two TCP segments, the second 50 ms after the first.
Servo (SDO) behaviour: writing KO 48 executes and clears its flags 0x8000000 (load defaults)
and 0x10000 (clear errors; also clears the error/warning bits 0x20000/0x10000 of KO 50 and the
error words KO 112/113, but a lasting "servoFault" puts its words back and sets 0x20000 again);
writing 1 to KO 26 runs the motor identification at once: KO 26 returns
to 0 and the busy bit 0x8000000 of KO 50 is cleared. Timko module "tim" object 0 is the save
command. Missing items are answered with status "error" and no data.
"""
import argparse
import json
import os
import random
import socket
import threading
import time

AUTH_KEY = 14906449837026721327
MASK = (1 << 64) - 1
ACTIONS = [lambda k: k * 3 + k, lambda k: (k * 11) ^ k, lambda k: k * 7 - k, lambda k: (k * 13) * k]
LOCK = threading.Lock()


def context(key):
    # CalculateAuthentication(key) + 4711, as the client sends it.
    return str((ACTIONS[key % 4](key) & MASK) ^ AUTH_KEY)


def text(value):
    return value if isinstance(value, str) else json.dumps(value)


def handle(req, reply, image):
    """Fills the reply; returns True when the image changed."""
    cmd, kind = req.get("cmd"), req.get("type")
    if req.get("dev") == "counter":
        counters, item = image.setdefault("counter", {}), str(req["item"])
        if cmd == "read" and item in counters:
            reply["data"] = str(counters[item])
        elif cmd == "write":
            counters[item] = int(req["data"])
            return True
        elif cmd != "close":
            reply["status"] = "error"
    elif kind == "eelib":
        items, key = image.setdefault("eelib", {}).setdefault(req["chip"] or "", {}), "%d.%d" % (req["group"], req["item"])
        if cmd == "read" and key in items:
            reply["itemType"], reply["data"] = items[key]["type"], items[key]["data"]
        elif cmd == "write":
            items[key] = {"type": req["itemType"], "data": text(req["data"])}
            return True
        elif cmd != "close":
            reply["status"] = "error"
    elif kind == "timko":
        objs, obj = image.setdefault("timko", {}).setdefault(req["module"], {}), str(req["obj"])
        if cmd == "read" and obj in objs:
            reply["val"] = str(objs[obj])
        elif cmd == "write" and req["module"] != "tim":
            objs[obj] = req["val"]
            return True
        elif cmd != "write":
            reply["status"] = "error"
    elif kind == "sdo":
        sdo, ko = image.setdefault("sdo", {}), req["koNo"]
        if cmd == "read" and str(ko) in sdo:
            reply["val"] = str(sdo[str(ko)])
        elif cmd == "write":
            val = req["val"]
            if ko == 48:
                if val & 0x10000:
                    fault = image.get("servoFault", {})  # a lasting fault is set again at once
                    sdo["112"], sdo["113"] = fault.get("112", 0), fault.get("113", 0)
                    sdo["50"] = sdo.get("50", 0) & ~0x30000 | (0x20000 if fault else 0)
                val &= ~0x8010000
            elif ko == 26 and val == 1:
                sdo["50"] = sdo.get("50", 0) & ~0x8000000
                val = 0
            sdo[str(ko)] = val
            return True
        else:
            reply["status"] = "error"
    elif kind == "eeprom":
        chips, chip = image.setdefault("eeprom", {}), req["chip"]
        mem = bytearray.fromhex(chips.get(chip, ""))
        if cmd == "read" and chip in chips:
            addr, n = req["addr"], req["len"]
            reply["data"] = (mem[addr:addr + n] + b"\xff" * n)[:n].hex().upper()
        elif cmd == "write":
            data, addr = bytes.fromhex(req["data"]), req["addr"]
            mem += b"\xff" * max(0, addr + len(data) - len(mem))
            mem[addr:addr + len(data)] = data
            chips[chip] = mem.hex().upper()
            return True
        else:
            reply["status"] = "error"
    else:
        reply["status"] = "error"
    return False


def serve(conn, args):
    key, buf = None, b""
    with conn:
        while True:
            data = conn.recv(65536)
            if not data:
                return
            buf += data
            try:
                req = json.loads(buf.decode("utf-8"))["request"][0]
            except ValueError:
                continue  # not all of the request yet
            buf = b""
            reply = {"cmd": req.get("cmd"), "dev": req.get("dev"), "id": req.get("id"), "status": "ok"}
            if req.get("dev") == "log":
                key = None if args.refuse_login else random.getrandbits(64)
                reply["status"], reply["data"] = ("refused", "") if key is None else ("ok", str(key))
            elif key is None or req.get("context") != context(key):
                reply["status"] = "error"
            else:
                with LOCK:
                    with open(args.image) as f:
                        image = json.load(f)
                    if handle(req, reply, image):
                        with open(args.image + ".tmp", "w") as f:
                            json.dump(image, f, indent=1)
                        os.replace(args.image + ".tmp", args.image)
            out = json.dumps({"reply": [reply]}).encode("utf-8")
            half = len(out) // 2 if args.split else 0
            if half:
                conn.sendall(out[:half])
                time.sleep(0.05)
            conn.sendall(out[half:])


def main():
    p = argparse.ArgumentParser()
    p.add_argument("--image", required=True)
    p.add_argument("--port", type=int, default=9900)
    p.add_argument("--refuse-login", action="store_true")
    p.add_argument("--split", action="store_true")
    args = p.parse_args()
    server = socket.create_server(("127.0.0.1", args.port))
    print("listening", server.getsockname()[1], flush=True)
    while True:
        conn, _ = server.accept()
        threading.Thread(target=serve, args=(conn, args), daemon=True).start()


if __name__ == "__main__":
    main()

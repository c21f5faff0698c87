#!/usr/bin/env python3
"""Stand-ins for the two devices, not part of the program: a Siemens TC35i-class GSM modem and an
NMEA 0183 GPS receiver, each on a pseudo-terminal linked at the path given.

  devices.py modem PATH DATAFILE   echoes each command that ends in \\r and answers AT^MONI,
                                   AT^SMONC and AT+CSQ in the modem's format from DATAFILE, read
                                   again for every command; any other command gets ERROR
  devices.py gps PATH NMEAFILE     writes the lines of NMEAFILE, each ended by \\r\\n, 0.2 s apart,
                                   from the top again at the end, reading the file again each round
"""
import os, pty, sys, time, tty

HEADER = "chann rs  dBm   MCC  MNC  LAC  cell NCC BCC PWR RXLev C1  I chann TS timAdv PWR dBm  Q  ChMod"
UNKNOWN_CELL = "000,000,0000,0000,00,0,0,-,-"


def open_link(path):
    master, slave = pty.openpty()
    tty.setraw(slave)            # the slave stays open, so the master reads no EIO between users
    if os.path.lexists(path):
        os.remove(path)
    os.symlink(os.ttyname(slave), path)
    print(f"{sys.argv[1]} stand-in: {path}", flush=True)
    return master


def read_data(name):
    data = {"cell": [], "call": "", "csq": "99,99"}
    for line in open(name):
        key, _, value = (part.strip() for part in line.partition("="))
        if key == "cell":
            data["cell"].append(value.split(","))
        elif key in data:
            data[key] = value
    return data


def answer(command, data):
    """The information lines of the reply, or None for a command the modem does not know."""
    cells = data["cell"]
    if command == "AT^MONI":
        mcc, mnc, lac, cell, bsic, chann, rssi, c1, c2 = cells[0]
        dbm = int(rssi) - 110
        line = (f"{chann:>5} {rssi:>2} {dbm:>4} {mcc:>5} {mnc:>3} {lac:>6} {cell:>4} {int(bsic) // 8:>2}"
                f" {int(bsic) % 8:>3}  33  -105 {c1:>3}  I")
        if data["call"]:
            ts, ta = data["call"].split(",")
            line += f" {chann:>4} {ts:>2} {ta:>4}     5 {dbm:>4}  0  S_FR"
        else:
            line += " No connection"
        return ["Serving Cell                        I Dedicated channel", HEADER, line]
    if command == "AT^SMONC":
        values = [",".join(cell) for cell in cells[:7]] + [UNKNOWN_CELL] * (7 - len(cells))
        return ["^SMONC: " + ",".join(values)]
    if command == "AT+CSQ":
        return ["+CSQ: " + data["csq"]]
    return None


def modem(path, name):
    master = open_link(path)
    received = b""
    while True:
        received += os.read(master, 256)
        while b"\r" in received:
            command, received = received.split(b"\r", 1)
            reply = answer(command.decode("ascii", "replace").strip(), read_data(name))
            if reply is None:
                tail = "\r\nERROR\r\n"
            else:
                tail = "\r\n" + "".join(line + "\r\n" for line in reply) + "\r\nOK\r\n"
            os.write(master, command + b"\r" + tail.encode("ascii"))


def gps(path, name):
    master = open_link(path)
    while True:
        for line in open(name).read().splitlines():
            os.write(master, (line + "\r\n").encode("ascii"))
            time.sleep(0.2)


if __name__ == "__main__":
    {"modem": modem, "gps": gps}[sys.argv[1]](sys.argv[2], sys.argv[3])

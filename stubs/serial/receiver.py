#!/usr/bin/env python3
# Stand-in for the cartridge programmer on the computer at the far end of the serial link.
#
# Usage: receiver.py PORT CTS_FILE IMAGE_FILE
# Reads programming frames from PORT (the far end of a socat pty pair): 0xB5, length word (9 + data
# length), block number word, block count word, bank, start address word (high byte + 0x80 when the
# block must not erase), data, XOR checksum of everything before it, 0x46; words lowest byte first.
# CTS is the first byte of CTS_FILE ('1' high, '0' low), read by modemlines.so in the sending
# process. CTS is high while waiting for a frame; after byte 0 and after byte 10 it drops for
# CTS_HOLD seconds (long enough for a polling sender to see it) and rises again. Bytes are read
# whatever CTS shows, so a sender pacing itself with delays works too. A frame that stops for
# FRAME_GAP seconds (counted from CTS rising) is dropped as incomplete; the sender pauses 200 ms
# before each block, also before a retried one, so a retried block starts a new frame.
# Good frames are written into IMAGE_FILE, 256 banks of 16K starting all 0xFF; a block that erases
# first sets its sector (four banks) to 0xFF. Block numbers must run 0..count-1 with one count; a
# block sent again straight after itself is accepted, and block 0 starts a new run. One line per
# frame goes to stdout, and a summary after the last block of a run and on exit.
import os
import select
import signal
import sys
import time
import tty

BANK_SIZE = 0x4000
NUMBER_OF_BANKS = 256
CTS_HOLD = 0.05
FRAME_GAP = 0.15

port, ctsPath, imagePath = sys.argv[1:4]
ctsFile = os.open(ctsPath, os.O_RDWR | os.O_CREAT, 0o644)
image = os.open(imagePath, os.O_RDWR | os.O_CREAT | os.O_TRUNC, 0o644)
os.write(image, b'\xff' * (BANK_SIZE * NUMBER_OF_BANKS))
line = os.open(port, os.O_RDWR | os.O_NOCTTY)
tty.setraw(line)
pending = bytearray()
framesOk = 0
framesBad = 0


def SetCts(high):
    os.pwrite(ctsFile, b'1' if high else b'0', 0)


def PulseCts():
    SetCts(False)
    time.sleep(CTS_HOLD)
    SetCts(True)


def Read(count, timeout):
    # Returns count bytes, or None (dropping what came) when nothing arrives for timeout seconds.
    while len(pending) < count:
        if not select.select([line], [], [], timeout)[0]:
            del pending[:]
            return None
        pending.extend(os.read(line, 4096))
    data = pending[:count]
    del pending[:count]
    return data


def Summary(*args):
    print("summary: %d frames ok, %d bad" % (framesOk, framesBad), flush=True)
    if args:
        SetCts(False)
        sys.exit(0)


signal.signal(signal.SIGTERM, Summary)
signal.signal(signal.SIGINT, Summary)

blockCount = None
expected = 0
while True:
    SetCts(True)
    if Read(1, None)[0] != 0xB5:
        continue
    PulseCts()
    frame = bytearray(b'\xb5')
    dataLength = 0
    header = Read(9, FRAME_GAP)
    if header is not None:
        frame += header
        PulseCts()
        dataLength = frame[1] + frame[2] * 256 - 9
        if 0 <= dataLength <= BANK_SIZE:
            rest = Read(dataLength + 2, FRAME_GAP)
            if rest is not None:
                frame += rest

    number = total = bank = start = 0
    erase = False
    if len(frame) < 10:
        error = "incomplete"
    else:
        number = frame[3] + frame[4] * 256
        total = frame[5] + frame[6] * 256
        bank = frame[7]
        start = frame[8] + (frame[9] & 0x7F) * 256
        erase = frame[9] & 0x80 == 0
        error = None
        checksum = 0
        for byte in frame[:-2]:
            checksum ^= byte
        if not 0 <= dataLength <= BANK_SIZE:
            error = "length"
        elif len(frame) != dataLength + 12:
            error = "incomplete"
        elif frame[-2] != checksum:
            error = "checksum"
        elif frame[-1] != 0x46:
            error = "end byte"
        elif start + dataLength > BANK_SIZE:
            error = "address"
        elif number == 0:
            blockCount = total
            expected = 0
        if error is None and (total != blockCount or number >= total):
            error = "block count"
        elif error is None and number != expected and number != expected - 1:
            error = "block number, expected %d" % expected

    print("frame %s: block %d of %d, bank %d, start 0x%04X, length %d%s" % (
        "ok" if error is None else "bad (" + error + ")", number, total, bank, start,
        dataLength, ", erase" if erase else ""), flush=True)
    if error is not None:
        framesBad += 1
        continue
    framesOk += 1
    if erase:
        os.pwrite(image, b'\xff' * (BANK_SIZE * 4), (bank & ~3) * BANK_SIZE)
    os.pwrite(image, bytes(frame[10:-2]), bank * BANK_SIZE + start)
    expected = number + 1
    if expected == blockCount:
        Summary()

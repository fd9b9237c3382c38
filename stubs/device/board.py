#!/usr/bin/env python3
# Stand-in for the TPCaps board, not the real firmware: a pty that streams
# element/status frames and answers 55 AA 09 parameter commands.
# Usage: board.py <link-path> [id:elementCount ...]   (default 0:4)
import math, os, select, signal, sys, time, tty

def frame(payload):
    ck = sum(payload) & 0xFFFF
    return bytes([0x55, 0xAA, len(payload) + 2] + payload + [ck & 0xFF, ck >> 8])

def send(fd, data):
    try:
        os.write(fd, data)
    except BlockingIOError:  # nobody reading: drop
        pass

def main():
    link = sys.argv[1]
    sensors = [tuple(int(x) for x in a.split(':')) for a in sys.argv[2:]] or [(0, 4)]
    master, slave = os.openpty()
    tty.setraw(slave)
    os.set_blocking(master, False)
    if os.path.lexists(link):
        os.unlink(link)
    os.symlink(os.ttyname(slave), link)
    signal.signal(signal.SIGTERM, lambda *a: sys.exit(0))
    print("board ready on %s -> %s" % (link, os.ttyname(slave)), flush=True)
    params, buf, t0, nxt = {}, bytearray(), time.time(), 0.0
    try:
        while True:
            now = time.time()
            if now >= nxt:
                nxt, t, out = now + 0.05, now - t0, bytearray()
                for sid, n in sensors:
                    touch = False
                    for idx in range(n):
                        cnt = int(500 + 300 * math.sin(t * 0.8 + idx * 1.3 + sid))
                        tch, prox = abs(cnt - 500) > 200, abs(cnt - 500) > 100
                        touch |= tch
                        out += frame([1, sid, idx, (tch << 4) | prox, 0xF4, 0x01, cnt & 0xFF, cnt >> 8])
                    pos = int(t * 40 + sid * 64) % 256
                    out += frame([0, sid, pos, 0, 0, (touch and 1) | 4])
                send(master, out)
            r, _, _ = select.select([master], [], [], max(0, nxt - time.time()))
            if r:
                buf += os.read(master, 4096)
            while True:  # parse 55 AA 09 code rw id v0..v3 (0x55 doubled) ckLo ckHi
                i = buf.find(b'\x55\xaa\x09')
                if i < 0:
                    del buf[:max(0, len(buf) - 2)]
                    break
                del buf[:i]
                j, val = 6, bytearray()
                while len(val) < 4 and j < len(buf):
                    if buf[j] == 0x55 and j + 1 >= len(buf):
                        break
                    val.append(buf[j])
                    j += 2 if buf[j] == 0x55 and buf[j + 1] == 0x55 else 1
                if len(val) < 4 or j + 2 > len(buf):
                    break
                code, rw, sid = buf[3], buf[4], buf[5]
                del buf[:j + 2]
                if rw == 1:
                    params[(sid, code)] = bytes(val)
                v = params.get((sid, code), bytes(4))
                send(master, frame([code, rw, sid] + list(v)))
    finally:
        if os.path.islink(link):
            os.unlink(link)

if __name__ == '__main__':
    main()

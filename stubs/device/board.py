#!/usr/bin/env python3
# Stand-in for the TPCaps board, not the real firmware: a pty that streams
# element/status frames and answers 55 AA 09 parameter commands.
# Usage: board.py <link-path> [id:elementCount ...]   (default 0:4)
import math, os, select, signal, sys, time, tty

def frame(payload):  # 55 AA len payload ckLo ckHi; len counts payload + checksum
    ck = sum(payload) & 0xFFFF
    return bytes([0x55, 0xAA, len(payload) + 2] + payload + [ck & 0xFF, ck >> 8])

def send(fd, data):
    try:
        os.write(fd, data)
    except OSError:  # host not reading (buffer full) or just closed: drop
        pass

def stream(t, sensors):
    out = bytearray()
    for sid, n in sensors:
        touch = 0
        for idx in range(n):
            d = int(300 * math.sin(t * 0.8 + idx * 1.3 + sid))
            cnt, tch, prox = 500 + d, int(abs(d) > 200), int(abs(d) > 100)
            touch |= tch
            out += frame([1, sid, idx, tch << 4 | prox, 0xF4, 0x01, cnt & 0xFF, cnt >> 8])
        out += frame([0, sid, int(t * 40 + sid * 64) % 256, 0, 0, touch | 4])
    return out

def commands(buf, params, master):  # 55 AA 09 code rw id v0..v3 (0x55 doubled) ckLo ckHi
    while True:
        i = buf.find(b'\x55\xaa\x09')
        if i < 0:
            del buf[:max(0, len(buf) - 2)]
            return
        del buf[:i]
        j, val = 6, bytearray()
        while len(val) < 4 and j < len(buf):
            if buf[j] == 0x55 and j + 1 >= len(buf):
                break
            val.append(buf[j])
            j += 2 if buf[j] == 0x55 and buf[j + 1] == 0x55 else 1
        if len(val) < 4 or j + 2 > len(buf):
            return  # incomplete, wait for more bytes
        code, rw, sid = buf[3], buf[4], buf[5]
        del buf[:j + 2]
        if rw == 1:
            params[(sid, code)] = bytes(val)
        send(master, frame([code, rw, sid] + list(params.get((sid, code), bytes(4)))))

def main():
    link = sys.argv[1]
    sensors = [tuple(int(x) for x in a.split(':')) for a in sys.argv[2:]] or [(0, 4)]
    master, slave = os.openpty()
    tty.setraw(slave)
    name = os.ttyname(slave)
    os.close(slave)  # so POLLHUP tells us no host has the port open
    os.set_blocking(master, False)
    if os.path.lexists(link):
        os.unlink(link)
    os.symlink(name, link)
    signal.signal(signal.SIGTERM, lambda *a: sys.exit(0))
    print("board ready on %s -> %s" % (link, name), flush=True)
    p = select.poll()
    p.register(master, select.POLLIN)
    params, buf, t0, nxt = {}, bytearray(), time.time(), 0.0
    try:
        while True:
            ev = dict(p.poll(max(0, nxt - time.time()) * 1000)).get(master, 0)
            hup = ev & select.POLLHUP
            if hup:  # nothing is sent while closed, so a new opener gets fresh data
                buf.clear()
                time.sleep(max(0, nxt - time.time()))
            elif ev & select.POLLIN:
                try:
                    buf += os.read(master, 4096)
                except OSError:
                    pass
                commands(buf, params, master)
            if time.time() >= nxt:
                nxt = time.time() + 0.05
                if not hup:
                    send(master, stream(time.time() - t0, sensors))
    finally:
        if os.path.islink(link):
            os.unlink(link)

if __name__ == '__main__':
    main()

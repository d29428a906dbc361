#!/usr/bin/env python3
# Stands in for the console's embedded devices (SBCs, DSP cards, routers, switches, panels).
# On each device address given it serves, from that device's folder <root>/<address>/ (the folder is
# the device's filesystem root):
#   - TFTP (UDP 69 and 6900 by default, --tftp-port to choose): read and write requests, the whole
#     transfer carried on the request's socket, options blksize, tsize and filesize answered with an
#     OACK; writes are stored in the folder; kill_*, execute_* and reconfigure (the reboot request)
#     are also logged; a missing *.err reads as empty and a missing log reads as this device's log;
#   - a telnet line service (TCP 23 and 49160): banner, option bytes skipped, each line answered;
#   - the UDP debug service (49163): "?" and every command answered with lines naming the address;
#   - the switch-fabric port (UDP 49165): each datagram decoded into the log.
# Everything goes to the log file (--log) and to stdout; "ready ..." is printed once all sockets
# are bound. A socket that cannot be bound is reported and the other services keep running.
#
#   python3 stubs/device/device.py --root DIR --addr 127.0.1.0 --addr 127.0.2.0 [--tftp-port 6969]

import argparse
import errno
import os
import posixpath
import selectors
import socket
import sys
import tempfile
import time

TELNET_PORTS = (23, 49160)
UDP_DEBUG_PORT = 49163
SWITCH_PORT = 49165

# Opcodes of the switch fabric (Draberia.Diagnostics.SwitchFabricMessages, plus DeskPcWs's wake-up).
SWITCH_OPCODES = {0x01: 'GO', 0x02: 'ROUTER_FIRST_GO', 0x03: 'PanelGo', 0x04: 'McsRequestMessage',
                  0x05: 'SetArp', 0x06: 'DspGoOverride', 0x07: 'WakeUp', 0x08: 'DspCardReset'}
ROUTE_MODES = {0: 'Normal'}

# TFTP opcodes and error codes
RRQ, WRQ, DATA, ACK, ERROR, OACK = 1, 2, 3, 4, 5, 6
ERR_NOT_FOUND, ERR_ACCESS, ERR_ILLEGAL = 1, 2, 4
RESEND_AFTER = 1.0      # seconds without an ack before a read resends its last packet
RESENDS = 5
WRITE_IDLE_LIMIT = 60.0  # seconds without data before a write is dropped

IAC, SB, SE = 255, 250, 240


class Log:
    """One log file plus stdout; keeps each address's lines for the device's own log file."""

    def __init__(self, path):
        self.file = open(path, 'a', encoding='utf-8')
        self.lines = {}

    def write(self, addr, service, text):
        line = '%s %s %s: %s' % (time.strftime('%H:%M:%S'), addr, service, text)
        print(line, flush=True)
        self.file.write(line + '\n')
        self.file.flush()
        self.lines.setdefault(addr, []).append(line)


def device_path(root, addr, name):
    """Maps a remote name onto the device folder: leading '/' dropped, '..' cannot leave it."""
    relative = posixpath.normpath('/' + name).lstrip('/')
    return os.path.join(root, addr, relative) if relative else None


class Transfer:
    def __init__(self, mode, name, path, blksize):
        self.mode = mode            # RRQ or WRQ
        self.name = name
        self.path = path
        self.blksize = blksize
        self.block = 0              # last block sent (read) or received (write)
        self.data = bytearray()
        self.last = b''             # last packet sent, resent on a time-out
        self.sent_at = time.monotonic()
        self.resends = 0


class Device:
    def __init__(self, server, addr):
        self.server = server
        self.addr = addr
        self.transfers = {}         # (local port, peer) -> Transfer

    def log(self, service, text):
        self.server.log.write(self.addr, service, text)

    # ---- TFTP ----

    def tftp(self, sock, data, peer):
        key = (sock.getsockname()[1], peer)
        opcode = int.from_bytes(data[:2], 'big') if len(data) >= 2 else 0
        if opcode in (RRQ, WRQ):
            self.tftp_request(sock, key, opcode, data, peer)
            return
        transfer = self.transfers.get(key)
        if transfer is None:
            self.send(sock, peer, error_packet(ERR_ILLEGAL, 'Unknown transfer'))
        elif opcode == DATA and transfer.mode == WRQ:
            self.tftp_data(sock, key, transfer, data, peer)
        elif opcode == ACK and transfer.mode == RRQ:
            if int.from_bytes(data[2:4], 'big') == transfer.block & 0xFFFF:
                self.tftp_next_block(sock, key, transfer, peer)
        elif opcode == ERROR:
            self.log('TFTP', '%s ended by the client: %s' % (transfer.name, data[4:].split(b'\0')[0].decode('ascii', 'replace')))
            del self.transfers[key]
        else:
            self.send(sock, peer, error_packet(ERR_ILLEGAL, 'Illegal TFTP operation'))

    def tftp_request(self, sock, key, opcode, data, peer):
        fields = data[2:].split(b'\0')
        name = fields[0].decode('ascii', 'replace')
        options = {}
        for i in range(2, len(fields) - 1, 2):
            if fields[i]:
                options[fields[i].decode('ascii', 'replace').lower()] = fields[i + 1].decode('ascii', 'replace')
        kind = 'RRQ' if opcode == RRQ else 'WRQ'
        self.log('TFTP', '%s %s from %s:%d %s' % (kind, name, peer[0], peer[1], ' '.join('%s=%s' % o for o in options.items())))
        self.transfers.pop(key, None)
        path = device_path(self.server.root, self.addr, name)
        if path is None or os.path.isdir(path):
            self.log('TFTP', '%s %s refused: not a file' % (kind, name))
            self.send(sock, peer, error_packet(ERR_ACCESS, 'Access violation'))
            return
        blksize = 512
        reply = []
        if 'blksize' in options and options['blksize'].isdigit():
            blksize = min(max(int(options['blksize']), 8), 65464)
            reply.append(('blksize', str(blksize)))
        transfer = Transfer(opcode, name, path, blksize)
        if opcode == RRQ:
            content = self.read_file(path, name)
            if content is None:
                self.log('TFTP', 'RRQ %s: file not found' % name)
                self.send(sock, peer, error_packet(ERR_NOT_FOUND, 'File not found'))
                return
            transfer.data = content
            for option in ('tsize', 'filesize'):
                if option in options:
                    reply.append((option, str(len(content))))
        elif 'tsize' in options:
            reply.append(('tsize', options['tsize']))
        self.transfers[key] = transfer
        if reply:
            packet = (OACK).to_bytes(2, 'big') + b''.join(k.encode() + b'\0' + v.encode() + b'\0' for k, v in reply)
            self.send_transfer(sock, transfer, peer, packet)
        elif opcode == RRQ:
            self.tftp_next_block(sock, key, transfer, peer)
        else:
            self.send_transfer(sock, transfer, peer, ack_packet(0))

    def read_file(self, path, name):
        """The file's bytes; a missing *.err is empty and a missing log is this device's log."""
        if os.path.isfile(path):
            with open(path, 'rb') as f:
                return bytearray(f.read())
        if name.lower().endswith('.err'):
            return bytearray()
        if 'log' in posixpath.basename(name).lower() or '/log/' in name.lower():
            return bytearray(''.join(line + '\n' for line in self.server.log.lines.get(self.addr, [])).encode())
        return None

    def tftp_next_block(self, sock, key, transfer, peer):
        if last_block_sent(transfer):
            del self.transfers[key]
            return
        start = transfer.block * transfer.blksize
        transfer.block += 1
        chunk = bytes(transfer.data[start:start + transfer.blksize])
        self.send_transfer(sock, transfer, peer, (DATA).to_bytes(2, 'big') + (transfer.block & 0xFFFF).to_bytes(2, 'big') + chunk)
        if last_block_sent(transfer):
            self.log('TFTP', 'RRQ %s: sent %d bytes' % (transfer.name, len(transfer.data)))

    def tftp_data(self, sock, key, transfer, data, peer):
        block = int.from_bytes(data[2:4], 'big')
        if block == (transfer.block + 1) & 0xFFFF:
            transfer.block += 1
            payload = data[4:]
            transfer.data += payload
            if len(payload) < transfer.blksize:
                self.store(transfer)
                del self.transfers[key]
            self.send_transfer(sock, transfer, peer, ack_packet(block))
        elif block == transfer.block & 0xFFFF:
            self.send_transfer(sock, transfer, peer, ack_packet(block))

    def store(self, transfer):
        os.makedirs(os.path.dirname(transfer.path), exist_ok=True)
        with open(transfer.path, 'wb') as f:
            f.write(transfer.data)
        self.log('TFTP', 'WRQ %s: stored %d bytes' % (transfer.name, len(transfer.data)))
        name = transfer.name.lstrip('/')
        if name.startswith('kill_'):
            self.log('COMMAND', 'KILL %s' % name[len('kill_'):])
        elif name.startswith('execute_'):
            self.log('COMMAND', 'EXECUTE %s' % name[len('execute_'):])
        elif name == 'reconfigure':
            self.log('COMMAND', 'REBOOT (reconfigure)')

    def send_transfer(self, sock, transfer, peer, packet):
        transfer.last = packet
        transfer.sent_at = time.monotonic()
        transfer.resends = 0
        self.send(sock, peer, packet)

    def tftp_timers(self, now):
        for key, transfer in list(self.transfers.items()):
            idle = now - transfer.sent_at
            if transfer.mode == WRQ and idle > WRITE_IDLE_LIMIT:
                self.log('TFTP', 'WRQ %s: no data, dropped' % transfer.name)
                del self.transfers[key]
            elif transfer.mode == RRQ and idle > RESEND_AFTER:
                if transfer.resends >= RESENDS:
                    # The client ends a read on the short last block without acknowledging it.
                    if not last_block_sent(transfer):
                        self.log('TFTP', 'RRQ %s: no ack, dropped' % transfer.name)
                    del self.transfers[key]
                else:
                    transfer.resends += 1
                    transfer.sent_at = now
                    self.send(self.server.tftp_socket(self.addr, key[0]), key[1], transfer.last)

    def send(self, sock, peer, packet):
        try:
            sock.sendto(packet, peer)
        except OSError as e:
            self.log('ERROR', 'send to %s:%d failed: %s' % (peer[0], peer[1], e))

    # ---- UDP debug service ----

    def udp_debug(self, sock, data, peer):
        # Another device's answer is not a command: answering it would start an endless exchange.
        if peer[1] == UDP_DEBUG_PORT and peer[0] in self.server.devices:
            return
        command = data.decode('ascii', 'replace').strip()
        self.log('DEBUG', 'command %r from %s:%d' % (command, peer[0], peer[1]))
        if command == '?':
            lines = ['%s debug service' % self.addr,
                     '%s up %d s' % (self.addr, time.monotonic() - self.server.started),
                     '%s commands: ? (this list); any other line is echoed' % self.addr]
        else:
            lines = ['%s: %s' % (self.addr, command), '%s: ok' % self.addr]
        self.send(sock, peer, ''.join(line + '\r\n' for line in lines).encode('ascii', 'replace'))

    # ---- switch fabric ----

    def switch(self, data, peer):
        self.log('SWITCH', '%s (from %s:%d)' % (decode_switch(data), peer[0], peer[1]))


def last_block_sent(transfer):
    """True once a read has sent its short last block."""
    return transfer.block > 0 and len(transfer.last) - 4 < transfer.blksize


def decode_switch(data):
    """One switch-fabric datagram as text: opcode name then its fields."""
    if not data:
        return 'empty datagram'
    opcode = data[0]
    name = SWITCH_OPCODES.get(opcode, 'unknown opcode 0x%02X' % opcode)
    if opcode in (0x01, 0x02) and len(data) >= 4:
        return '%s console=%d.%d routeMode=%s' % (name, data[1], data[2], ROUTE_MODES.get(data[3], data[3]))
    if opcode == 0x03 and len(data) >= 32:
        return '%s console=%d.%d routeMode=%s mac=%s ip=%s session=%s' % (
            name, data[1], data[2], ROUTE_MODES.get(data[3], data[3]), mac_text(data[5:11]),
            ip_text(data[11:15]), data[16:32].hex().upper())
    if opcode == 0x05 and len(data) >= 11:
        return '%s ip=%s mac=%s' % (name, ip_text(data[1:5]), mac_text(data[5:11]))
    if opcode == 0x06 and len(data) >= 2:
        return '%s %s' % (name, 'on' if data[1] else 'off')
    if opcode in SWITCH_OPCODES:
        return '%s (%d bytes)' % (name, len(data))
    return '%s (%d bytes) %s' % (name, len(data), data[:32].hex().upper())


def ip_text(b):
    return '.'.join(str(x) for x in b)


def mac_text(b):
    return '-'.join('%02X' % x for x in b)


def error_packet(code, message):
    return (ERROR).to_bytes(2, 'big') + code.to_bytes(2, 'big') + message.encode('ascii') + b'\0'


def ack_packet(block):
    return (ACK).to_bytes(2, 'big') + (block & 0xFFFF).to_bytes(2, 'big')


class TelnetConnection:
    def __init__(self, device, conn, peer, port):
        self.device = device
        self.conn = conn
        self.peer = peer
        self.port = port
        self.pending = b''          # bytes not yet parsed (an option sequence cut by a read)
        self.line = bytearray()
        self.after_cr = False

    def receive(self, data):
        """Skips telnet option sequences, splits the rest into lines and answers each line."""
        data = self.pending + data
        self.pending = b''
        i = 0
        while i < len(data):
            b = data[i]
            if b == IAC:
                if i + 1 >= len(data):
                    self.pending = data[i:]
                    break
                command = data[i + 1]
                if command == IAC:
                    self.add(IAC)
                    i += 2
                elif command == SB:
                    end = data.find(bytes([IAC, SE]), i + 2)
                    if end < 0:
                        self.pending = data[i:]
                        break
                    i = end + 2
                elif 251 <= command <= 254:      # WILL, WONT, DO, DONT and their option byte
                    if i + 2 >= len(data):
                        self.pending = data[i:]
                        break
                    i += 3
                else:
                    i += 2
                continue
            self.add(b)
            i += 1

    def add(self, b):
        if b in (10, 0) and self.after_cr:
            self.after_cr = False
            return
        self.after_cr = b == 13
        if b in (10, 13):
            text = self.line.decode('ascii', 'replace')
            self.line = bytearray()
            self.device.log('TELNET', 'port %d line %r' % (self.port, text))
            self.conn.sendall(('%s: %s\r\n' % (self.device.addr, text)).encode('ascii', 'replace'))
        else:
            self.line.append(b)


class Server:
    def __init__(self, root, addresses, tftp_ports, log):
        self.root = root
        self.log = log
        self.started = time.monotonic()
        self.selector = selectors.DefaultSelector()
        self.devices = {addr: Device(self, addr) for addr in addresses}
        self.tftp_sockets = {}
        self.bound = 0
        self.failed = 0
        for addr, device in self.devices.items():
            os.makedirs(os.path.join(root, addr), exist_ok=True)
            for port in tftp_ports:
                sock = self.bind(addr, port, socket.SOCK_DGRAM, 'TFTP', device.tftp)
                if sock:
                    self.tftp_sockets[(addr, port)] = sock
            for port in TELNET_PORTS:
                self.bind(addr, port, socket.SOCK_STREAM, 'TELNET', self.accept_handler(device, port))
            self.bind(addr, UDP_DEBUG_PORT, socket.SOCK_DGRAM, 'DEBUG', device.udp_debug)
            self.bind(addr, SWITCH_PORT, socket.SOCK_DGRAM, 'SWITCH', lambda s, d, p, device=device: device.switch(d, p))

    def bind(self, addr, port, kind, service, handler):
        sock = socket.socket(socket.AF_INET, kind)
        # The updater's UDP debug window binds 49163 on every address of this machine itself, which
        # Linux allows beside this socket only when both sockets ask for address reuse.
        if kind == socket.SOCK_STREAM or port == UDP_DEBUG_PORT:
            sock.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
        try:
            sock.bind((addr, port))
            if kind == socket.SOCK_STREAM:
                sock.listen(8)
        except OSError as e:
            sock.close()
            self.failed += 1
            self.log.write(addr, service, 'cannot bind port %d: %s' % (port, e.strerror or e))
            return None
        sock.setblocking(False)
        self.selector.register(sock, selectors.EVENT_READ, handler)
        self.bound += 1
        return sock

    def tftp_socket(self, addr, port):
        return self.tftp_sockets[(addr, port)]

    def accept_handler(self, device, port):
        def accept(sock, _data, _peer):
            conn, peer = sock.accept()
            conn.settimeout(2)
            connection = TelnetConnection(device, conn, peer, port)
            device.log('TELNET', 'port %d connection from %s:%d' % (port, peer[0], peer[1]))
            conn.sendall(('%s device stand-in, telnet port %d\r\n' % (device.addr, port)).encode('ascii'))
            self.selector.register(conn, selectors.EVENT_READ, lambda c, data, p: self.telnet_read(connection, data))
        accept.stream_listener = True
        return accept

    def telnet_read(self, connection, data):
        if data:
            connection.receive(data)
        else:
            connection.device.log('TELNET', 'port %d connection from %s:%d closed' % (connection.port, connection.peer[0], connection.peer[1]))
            self.selector.unregister(connection.conn)
            connection.conn.close()

    def run(self):
        print('ready %s (%d sockets bound, %d failed)' % (' '.join(self.devices), self.bound, self.failed), flush=True)
        while True:
            for key, _ in self.selector.select(0.2):
                sock, handler = key.fileobj, key.data
                try:
                    if getattr(handler, 'stream_listener', False):
                        handler(sock, None, None)
                    elif sock.type == socket.SOCK_STREAM:
                        try:
                            data = sock.recv(4096)
                        except ConnectionError:
                            data = b''
                        handler(sock, data, None)
                    else:
                        data, peer = sock.recvfrom(65536)
                        handler(sock, data, peer)
                except OSError as e:
                    if e.errno not in (errno.EAGAIN, errno.ECONNREFUSED):
                        self.log.write('-', 'ERROR', str(e))
                except Exception as e:
                    self.log.write('-', 'ERROR', '%s: %s' % (type(e).__name__, e))
            now = time.monotonic()
            for device in self.devices.values():
                device.tftp_timers(now)


def main():
    parser = argparse.ArgumentParser(description='Stand-in for the console\'s embedded devices.')
    parser.add_argument('--root', required=True, help='folder holding one folder per device address')
    parser.add_argument('--addr', action='append', required=True, help='device address (repeat for more)')
    parser.add_argument('--tftp-port', action='append', type=int,
                        help='TFTP port (repeatable; default 69 and 6900, the ports the updater uses)')
    parser.add_argument('--log', default=os.path.join(tempfile.gettempdir(), 'device-stand-in.log'),
                        help='log file (appended)')
    args = parser.parse_args()
    server = Server(os.path.abspath(args.root), args.addr, args.tftp_port or [69, 6900], Log(args.log))
    try:
        server.run()
    except KeyboardInterrupt:
        pass


if __name__ == '__main__':
    main()

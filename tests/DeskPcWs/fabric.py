#!/usr/bin/env python3
# Test helper for DeskPcWsTests, run inside one of console-net.sh's namespaces: the far ends DeskPcWs talks to.
# Binds a UDP endpoint on each ADDR:PORT argument, prints "ready", then prints each datagram received as
# "udp ADDR:PORT HEX" (the endpoint it came to) and each chunk read from a TCP connection as "tcp HEX".
# Stdin lines: "udp ADDR:PORT HEX" sends a datagram from the first endpoint; "tcp ADDR:PORT HEX" connects and
# sends the bytes (the connection stays open until stdin ends).
import binascii
import selectors
import socket
import sys

selector = selectors.DefaultSelector()
endpoints = []
for argument in sys.argv[1:]:
    address, port = argument.rsplit(':', 1)
    endpoint = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    endpoint.bind((address, int(port)))
    selector.register(endpoint, selectors.EVENT_READ, 'udp ' + argument)
    endpoints.append(endpoint)
selector.register(sys.stdin, selectors.EVENT_READ, 'stdin')
print('ready', flush=True)
while True:
    for key, _ in selector.select():
        if key.data == 'stdin':
            line = sys.stdin.readline()
            if not line:
                sys.exit(0)
            kind, target, data = line.split()
            address, port = target.rsplit(':', 1)
            if kind == 'udp':
                endpoints[0].sendto(binascii.unhexlify(data), (address, int(port)))
            else:
                connection = socket.create_connection((address, int(port)), timeout=5)
                selector.register(connection, selectors.EVENT_READ, 'tcp')
                connection.sendall(binascii.unhexlify(data))
        elif key.data == 'tcp':
            data = key.fileobj.recv(4096)
            if not data:
                selector.unregister(key.fileobj)
                continue
            print('tcp', binascii.hexlify(data).decode(), flush=True)
        else:
            data = key.fileobj.recvfrom(2048)[0]
            print(key.data, binascii.hexlify(data).decode(), flush=True)

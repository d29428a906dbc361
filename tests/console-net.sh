#!/bin/sh
# The console network's test hosts for DeskPcWs (and SnmpAgent), on loopback addresses and closed off from
# this machine's own network: two network namespaces joined by a veth pair.
#   draberia-desk: the desk PC. Its adapter drdesk has MAC 00:0d:07:00:12:34 and 127.1.18.52/16 (the address
#                  ends in the MAC's last two bytes, so the console number is 127.1), and 127.2.18.52/16 to
#                  reach a second console, 127.2, that a GO or PanelGo may move it to (the netsh stand-in
#                  changes no address); its own loopback keeps only 127.0.0.1, where the Java agent and the
#                  rebroadcast listeners are.
#   draberia:      the fabric, on drfab: the switches 127.1.0.1 and 127.2.0.1 and the SBCs 127.1.1.0,
#                  127.1.2.0, 127.2.1.0 and 127.2.2.0.
# route_localnet lets 127.1.x.y travel over the veth pair. Neither namespace has a route anywhere else.
# Run a program on a side with `ip netns exec draberia-desk ...` or `ip netns exec draberia ...`.
# Usage: console-net.sh up|down (as root)
case "$1" in
up)
    ip netns add draberia-desk || exit 1
    ip netns add draberia || exit 1
    ip -n draberia-desk link add drdesk type veth peer name drfab netns draberia
    for ns in draberia-desk draberia; do
        ip netns exec $ns sysctl -qw net.ipv4.conf.all.route_localnet=1
        ip -n $ns link set lo up
        ip -n $ns addr del 127.0.0.1/8 dev lo
        ip -n $ns addr add 127.0.0.1/32 dev lo
    done
    ip netns exec draberia-desk sysctl -qw net.ipv4.conf.drdesk.route_localnet=1
    ip netns exec draberia sysctl -qw net.ipv4.conf.drfab.route_localnet=1
    ip -n draberia-desk link set drdesk address 00:0d:07:00:12:34
    ip -n draberia-desk addr add 127.1.18.52/16 dev drdesk
    ip -n draberia-desk addr add 127.2.18.52/16 dev drdesk
    for a in 127.1.0.1 127.1.1.0 127.1.2.0 127.2.0.1 127.2.1.0 127.2.2.0; do ip -n draberia addr add $a/16 dev drfab; done
    ip -n draberia-desk link set drdesk up
    ip -n draberia link set drfab up
    ;;
down)
    ip netns del draberia-desk 2>/dev/null
    ip netns del draberia 2>/dev/null
    ;;
esac
exit 0

#!/bin/sh
# Stand-in for the console's log-gathering batch file, which ProgramUpdater's Gather Logs runs as
# "RETRIEVE_LOGS.bat <octet 1> <octet 2> <password> <requester>". It writes the logs of the console's
# primary and secondary SBC (<octet 1>.<octet 2>.1.0 and .2.0), named from those addresses, into
# DraberiaLogs on the Desktop (as Mono finds it: $XDG_DESKTOP_DIR, else ~/Desktop) and exits 0.
logs="${XDG_DESKTOP_DIR:-$HOME/Desktop}/DraberiaLogs"
mkdir -p "$logs" || exit 1
for sbc in "$1.$2.1.0" "$1.$2.2.0"; do
    echo "Log of $sbc gathered for $4 on $(date)" > "$logs/$sbc.log" || exit 1
done
exit 0

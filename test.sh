#!/bin/bash
# Builds the solution and the native stand-ins, then runs every test under Mono.
# Prints a closing line "N passed, N failed"; exits non-zero on any failure.
set -o pipefail
cd "$(dirname "$0")"
for c in stubs/native/*.c; do
    [ -e "$c" ] || continue
    gcc -shared -fPIC -O2 -o "stubs/native/lib$(basename "$c" .c).so" "$c" || exit 1
done
dotnet build Draberia.sln -nologo -v q || exit 1
export MONO_IOMAP=all LD_LIBRARY_PATH="$PWD/stubs/native${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" PATH="$PWD/stubs/bin:$PATH"
if [ -z "$DISPLAY" ]; then
    Xvfb :91 -screen 0 1280x1024x24 >/dev/null 2>&1 &
    XVFB=$!
    trap 'kill $XVFB 2>/dev/null' EXIT
    export DISPLAY=:91
    sleep 1
fi
RUNNER=~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
rm -f /tmp/draberia-tests.xml   # a runner that dies leaves no report, not an old one
mono "$RUNNER" tests/bin/Debug/net48/Draberia.Tests.dll -parallel none -xml /tmp/draberia-tests.xml "$@" | tee /tmp/draberia-tests.out
rc=$?
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse('/tmp/draberia-tests.xml').getroot().find('assembly')
t, f, s = int(a.get('total')), int(a.get('failed')) + int(a.get('errors', 0)), int(a.get('skipped'))
print(f"{t - f - s} passed, {f} failed" + (f", {s} skipped" if s else ""))
PY
exit $rc

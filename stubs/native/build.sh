#!/bin/sh
# Builds the native stand-ins (this folder's C files) with gcc into OUT (default ./bin), once, under a lock.
set -e
cd "$(dirname "$0")"
OUT="${1:-bin}"
mkdir -p "$OUT/Receiver"
exec 9>"$OUT/.lock"
flock 9
build() # output soname sources...
{
	out="$1"; soname="$2"; shift 2
	newer=$(find "$@" -newer "$out" 2>/dev/null | head -1)
	if [ ! -f "$out" ] || [ -n "$newer" ]; then
		gcc -shared -fPIC -O2 -Wl,-soname,"$soname" -o "$out.tmp" "$@" -ldl
		mv "$out.tmp" "$out"
	fi
}
build "$OUT/libkernel32.so" libkernel32.so kernel32.c
build "$OUT/libuser32.so" libuser32.so user32.c
build "$OUT/epclient64.dll" epclient64.dll epclient.c
build "$OUT/epclient32.dll" epclient32.dll epclient.c
build "$OUT/Receiver/ObrotroBrandHelper.dll" ObrotroBrandHelper.dll ObrotroBrandHelper.c
build "$OUT/Receiver/FeatureFlagHelper.dll" FeatureFlagHelper.dll FeatureFlagHelper.c
cp FeatureFlagHelper.flags "$OUT/Receiver/"

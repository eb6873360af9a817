#!/bin/bash
# make-test-package.sh EXITCODE OUT.EXE [signer|other|none]
# Makes a DUP test package from the DupInstaller stand-in: copies the built DupInstaller.exe, patches its marker
# "DUPTEST:EXIT=000" (UTF-16 in the string heap) to the exit code given (0..255: exit codes are 8-bit on Linux),
# then signs it with stubs/signing/sign.sh as the maker ("signer", default) or someone else ("other"), or not ("none").
set -eu
CODE=${1:?exit code}; OUT=${2:?output file}; WHO=${3:-signer}
[[ "$CODE" =~ ^[0-9]+$ && "$CODE" -le 255 ]] || { echo "exit code must be 0..255: $CODE" >&2; exit 2; }
mkdir -p "$(dirname "$OUT")"
HERE=$(cd "$(dirname "$0")" && pwd)
EXE=${DUP_STUB_EXE:-$HERE/bin/Debug/DupInstaller.exe}
[ -f "$EXE" ] || (cd "$HERE" && dotnet build -nologo -v q -o "$HERE/bin/Debug" DupInstaller.csproj >/dev/null)
python3 - "$EXE" "$OUT" "$CODE" <<'PY'
import sys
src, out, code = sys.argv[1], sys.argv[2], int(sys.argv[3])
data = open(src, 'rb').read()
old = "DUPTEST:EXIT=000".encode('utf-16-le')
new = ("DUPTEST:EXIT=%03d" % code).encode('utf-16-le')
assert data.count(old) >= 1, "marker not found"
open(out, 'wb').write(data.replace(old, new))
PY
chmod +x "$OUT"
if [ "$WHO" != none ]; then "$HERE/../signing/sign.sh" "$OUT" "$OUT" "$WHO"; fi

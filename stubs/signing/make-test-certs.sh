#!/bin/bash
# Test signing certificates for tries and tests (stands in for the maker's code-signing PKI).
# Makes, in DIR (default: $HOME/.torritix-test-signing):
#   root.crt/root.key        a test root CA, trusted for Mono's current user (certmgr, Trust store); its name is unique
#                            (Mono finds an issuer by name: two trusted roots of one name would break the chains)
#   signer.crt/signer.key    a code-signing certificate of the maker (CN/O "Torritix Inc."), issued by the root
#   other.crt/other.key      a code-signing certificate of someone else, issued by the same root
# Existing files are kept (run again: nothing changes). Usage: make-test-certs.sh [DIR]
set -euo pipefail
DIR=${1:-$HOME/.torritix-test-signing}
mkdir -p "$DIR"
cd "$DIR"
# one maker at a time (tests sign in parallel)
exec 9>"$DIR/.lock"
flock 9

if [ ! -f root.crt ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 \
    -subj "/CN=Torritix Test Root CA $(openssl rand -hex 4)/O=Torritix Test PKI" \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
    -keyout root.key -out root.crt 2>/dev/null
fi

make_signer() { # name subject
  local name=$1 subject=$2
  [ -f "$name.crt" ] && return 0
  openssl req -newkey rsa:2048 -nodes -sha256 -subj "$subject" -keyout "$name.key" -out "$name.csr" 2>/dev/null
  printf 'basicConstraints=CA:FALSE\nkeyUsage=critical,digitalSignature\nextendedKeyUsage=codeSigning\n' > "$name.ext"
  openssl x509 -req -in "$name.csr" -CA root.crt -CAkey root.key -CAcreateserial -sha256 -days 1825 \
    -extfile "$name.ext" -out "$name.crt" 2>/dev/null
  rm -f "$name.csr" "$name.ext"
}
make_signer signer "/CN=Torritix Inc./O=Torritix Inc."
make_signer other "/CN=Other Vendor Ltd./O=Other Vendor Ltd."

# Trust the root for Mono (current user); certmgr answers "already exists" when it is there.
certmgr -add -c Trust root.crt >/dev/null 2>&1 || true
echo "$DIR"

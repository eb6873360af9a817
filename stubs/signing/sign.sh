#!/bin/bash
# Signs a PE (exe/dll) or CAB file with Authenticode (osslsigncode), in place or to OUT.
# Usage: sign.sh FILE [OUT] [signer|other]   (certificates from make-test-certs.sh, DIR $TORRITIX_SIGNING_DIR
# or $HOME/.torritix-test-signing; they are made when missing)
set -euo pipefail
HERE=$(cd "$(dirname "$0")" && pwd)
IN=$1; OUT=${2:-$1}; WHO=${3:-signer}
DIR=$("$HERE/make-test-certs.sh" "${TORRITIX_SIGNING_DIR:-$HOME/.torritix-test-signing}")
TMP=$(mktemp -u "${OUT}.XXXXXX")
osslsigncode sign -certs "$DIR/$WHO.crt" -key "$DIR/$WHO.key" -h sha256 -in "$IN" -out "$TMP" >/dev/null
mv -f "$TMP" "$OUT"

#!/usr/bin/env bash
# Starts the stand-in for the People HR API (not the real service) on 127.0.0.1.
# Usage: start.sh DATA_FILE PORT
# Makes a self-signed certificate for localhost if there is none and adds it to Mono's
# trust store, so that People.Api reaches https://localhost:PORT.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
data=${1:?usage: start.sh DATA_FILE PORT}
port=${2:?usage: start.sh DATA_FILE PORT}
certs="$here/certs"
if [ ! -f "$certs/localhost.pem" ]; then
  mkdir -p "$certs"
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost/OU=People HR API stand-in $(date +%s%N)" \
    -addext "subjectAltName=DNS:localhost" \
    -keyout "$certs/localhost.key" -out "$certs/localhost.pem" 2>/dev/null
fi
cert-sync --quiet --user "$certs/localhost.pem" >/dev/null
exec python3 "$here/server.py" "$data" --port "$port" --cert "$certs/localhost.pem" --key "$certs/localhost.key"

#!/usr/bin/env bash
# Stand-in for the WFM server's TLS certificate: makes a self-signed certificate (unique CN, SAN localhost and
# 127.0.0.1) for stubs/Server in the folder $1 (default $HOME/.wfm-stand-in, outside git), keeping an existing one,
# and prints the environment the server (Kestrel) and its clients need:  eval "$(stubs/setup-cert.sh)"
set -euo pipefail
dir="${1:-$HOME/.wfm-stand-in}"
command -v openssl >/dev/null || { apt-get update >&2 && apt-get install -y openssl >&2; }
mkdir -p "$dir" && dir="$(cd "$dir" && pwd)"
if [ ! -s "$dir/cert.pem" ] || [ ! -s "$dir/key.pem" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 825 -keyout "$dir/key.pem" -out "$dir/cert.pem" \
    -subj "/CN=wfm-stand-in-$(openssl rand -hex 6)" -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" 2>/dev/null
fi
echo "export Kestrel__Certificates__Default__Path='$dir/cert.pem'"
echo "export Kestrel__Certificates__Default__KeyPath='$dir/key.pem'"
echo "export SSL_CERT_FILE='$dir/cert.pem'"

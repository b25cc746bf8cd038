#!/usr/bin/env bash
# Prepares this machine for the VDA token endpoint stand-in and starts it.
#   start.sh --setup-only   hosts entry, certificate, trust (what tests need; they start the endpoint themselves)
#   start.sh [PORT]         the same, then starts the endpoint in the background (default port 8443)
#   start.sh --stop         stops the endpoint started by this script
# Host name: $VDA_SSO_HOST (default acme.vda-sso.test). Files: ~/.mitero-vda-sso. Needs root for
# /etc/hosts and the trust stores.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dir="$HOME/.mitero-vda-sso"
host=${VDA_SSO_HOST:-acme.vda-sso.test}
domain=vda-sso.test
anchor=/usr/local/share/ca-certificates/mitero-vda-sso-test-ca.crt
mkdir -p "$dir"

if [ "${1:-}" = "--stop" ]; then
  [ -f "$dir/endpoint.pid" ] && kill "$(cat "$dir/endpoint.pid")" 2>/dev/null || true
  rm -f "$dir/endpoint.pid"
  exit 0
fi

# The host name resolves to this machine.
grep -qE "^127\.0\.0\.1[[:space:]]+$host([[:space:]]|$)" /etc/hosts || echo "127.0.0.1 $host" >> /etc/hosts

# A small CA and a server certificate for *.vda-sso.test, made once.
if [ ! -f "$dir/endpoint.pfx" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Mitero VDA SSO test CA" \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
    -keyout "$dir/ca.key" -out "$dir/ca.crt" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=*.$domain" -keyout "$dir/endpoint.key" -out "$dir/endpoint.csr" 2>/dev/null
  printf 'subjectAltName=DNS:*.%s,DNS:%s\nextendedKeyUsage=serverAuth\n' "$domain" "$domain" > "$dir/endpoint.ext"
  openssl x509 -req -in "$dir/endpoint.csr" -CA "$dir/ca.crt" -CAkey "$dir/ca.key" -CAcreateserial -days 3650 \
    -extfile "$dir/endpoint.ext" -out "$dir/endpoint.crt" 2>/dev/null
  # Mono reads PKCS#12 with the older algorithms only.
  openssl pkcs12 -export -inkey "$dir/endpoint.key" -in "$dir/endpoint.crt" -out "$dir/endpoint.pfx" -passout pass:vda-sso \
    -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
fi

# This machine and Mono trust the CA.
if ! cmp -s "$dir/ca.crt" "$anchor"; then
  cp "$dir/ca.crt" "$anchor"
  update-ca-certificates >/dev/null 2>&1
  cert-sync /etc/ssl/certs/ca-certificates.crt >/dev/null
fi

[ "${1:-}" = "--setup-only" ] && exit 0

port=${1:-8443}
exe="$here/bin/Release/net48/VdaTokenEndpoint.exe"
[ -f "$exe" ] || dotnet build "$here/VdaTokenEndpoint.csproj" -c Release -nologo -v q
"$0" --stop
nohup mono "$exe" "$port" "$dir/endpoint.pfx" vda-sso </dev/null >"$dir/endpoint.log" 2>&1 &
echo $! > "$dir/endpoint.pid"
sleep 1
cat "$dir/endpoint.log"

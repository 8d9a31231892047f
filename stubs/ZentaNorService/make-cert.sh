#!/usr/bin/env bash
# Stand-in for the ZentaNor web service: makes a certificate for https://localhost:PORT/, gives it to
# Mono's HttpListener for that port and makes Mono's clients trust it.
set -euo pipefail
port=${1:?port}
dir=$(mktemp -d)
# Each port's certificate has a subject of its own: Mono's trust store files certificates by subject.
openssl req -x509 -newkey rsa:2048 -nodes -keyout "$dir/key.pem" -out "$dir/cert.pem" -days 30 \
  -subj "/CN=localhost/OU=$port" -addext subjectAltName=DNS:localhost 2>/dev/null
mkdir -p ~/.config/.mono/httplistener
openssl x509 -in "$dir/cert.pem" -outform DER -out ~/.config/.mono/httplistener/"$port".cer
openssl rsa -in "$dir/key.pem" -outform PVK -pvk-none -out ~/.config/.mono/httplistener/"$port".pvk 2>/dev/null
# Mono's clients trust the certificates of every port made here, and no older ones.
rm -rf ~/.config/.mono/certs ~/.config/.mono/new-certs
for cer in ~/.config/.mono/httplistener/*.cer; do openssl x509 -inform DER -in "$cer"; done > "$dir/all.pem"
cert-sync --quiet --user "$dir/all.pem"
rm -rf "$dir"

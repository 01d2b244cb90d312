#!/bin/sh
# Part of the stand-in in stubs/Services (not the real BNI billing gateway): makes the fixed host that
# NotificationService calls, https://billing-gateway.example/api/billing, reach services.py on this machine.
# Run once as root: a local CA and a certificate for the host (in $DIR), the CA trusted by the system
# and by Mono (cert-sync on the whole bundle: given a single file it would drop every other root from
# Mono's store), and a hosts entry. Then start: services.py --https-port 443 --cert $DIR/host.crt --key $DIR/host.key
set -e
HOST=billing-gateway.example
DIR=${1:-/var/lib/telvilio-services}
mkdir -p "$DIR" && cd "$DIR"
if [ ! -f host.crt ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=TELVILIO stand-in CA" \
    -keyout ca.key -out ca.crt -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign"
  openssl req -newkey rsa:2048 -nodes -subj "/CN=$HOST" -keyout host.key -out host.csr
  printf "subjectAltName=DNS:%s\nbasicConstraints=CA:FALSE\nextendedKeyUsage=serverAuth\n" "$HOST" > host.ext
  openssl x509 -req -in host.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 3650 -extfile host.ext -out host.crt
fi
cp ca.crt /usr/local/share/ca-certificates/telvilio-standin-ca.crt
update-ca-certificates
cert-sync /etc/ssl/certs/ca-certificates.crt
grep -q "[[:space:]]$HOST\$" /etc/hosts || echo "127.0.0.1 $HOST" >> /etc/hosts

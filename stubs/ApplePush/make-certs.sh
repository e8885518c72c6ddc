#!/usr/bin/env bash
# Stands in for the certificates of Apple's push service: makes with openssl a local authority
# (ca.pem), the stand-in's server certificate (server.pfx, for 127.0.0.1 and localhost) and an
# app's client certificate (client.p12), both PKCS#12 with the given password, then trusts the
# authority for Mono with cert-sync --user. Keeps certificates already made in the directory.
# Usage: make-certs.sh [directory, default ./certs beside this script] [password, default applepush]
set -euo pipefail
dir=${1:-$(dirname "$0")/certs}
pass=${2:-applepush}
mkdir -p "$dir"
cd "$dir"
if [ ! -f ca.pem ]; then
	openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=ApplePush stand-in CA $(date +%s%N)" \
		-addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
		-keyout ca.key -out ca.pem 2>/dev/null
fi
issue() # name, common name, extensions, PKCS#12 file
{
	[ -f "$4" ] && return
	openssl req -newkey rsa:2048 -nodes -subj "/CN=$2" -keyout "$1.key" -out "$1.csr" 2>/dev/null
	printf "$3" > "$1.ext"
	openssl x509 -req -in "$1.csr" -CA ca.pem -CAkey ca.key -CAcreateserial -days 3650 \
		-extfile "$1.ext" -out "$1.pem" 2>/dev/null
	# Mono reads PKCS#12 only with the older SHA1/3DES protection.
	openssl pkcs12 -export -in "$1.pem" -inkey "$1.key" -out "$4" -passout "pass:$pass" \
		-certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
}
# Mono matches the host name against DNS names only, so 127.0.0.1 is listed as one too.
issue server 127.0.0.1 "basicConstraints=CA:FALSE\nextendedKeyUsage=serverAuth\nsubjectAltName=IP:127.0.0.1,DNS:127.0.0.1,DNS:localhost\n" server.pfx
issue client "ApplePush stand-in client" "basicConstraints=CA:FALSE\nextendedKeyUsage=clientAuth\n" client.p12
# cert-sync drops the user's trusted certificates that its list lacks, so the list keeps them.
store=${XDG_CONFIG_HOME:-$HOME/.config}/.mono/certs/Trust
cp ca.pem trusted.pem
for cer in "$store"/*.cer; do
	[ -f "$cer" ] && openssl x509 -inform der -in "$cer" >> trusted.pem
done
cert-sync --quiet --user trusted.pem

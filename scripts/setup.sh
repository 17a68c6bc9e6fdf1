#!/bin/bash
# Installs what SelriVia, its stand-ins and its tests need on Debian (run as root).
set -e
packages="mono-devel libmono-system-windows-forms4.0-cil ca-certificates-mono xvfb xauth locales openssl"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q $packages
fi
# The program parses Swedish numbers and dates: it runs with LANG=sv_SE.UTF-8.
if ! locale -a | grep -qi '^sv_SE.utf8$'; then
    sed -i 's/^# *sv_SE.UTF-8 UTF-8/sv_SE.UTF-8 UTF-8/' /etc/locale.gen
    grep -q '^sv_SE.UTF-8 UTF-8' /etc/locale.gen || echo 'sv_SE.UTF-8 UTF-8' >> /etc/locale.gen
    locale-gen
fi
# The Cymevel server stand-in serves https://localhost/ with a certificate from a local CA, which the
# system's store and Mono's trust (ca-certificates-mono syncs Mono's store on update-ca-certificates).
certs=/etc/selrivia
if [ ! -f $certs/localhost.key ]; then
    mkdir -p $certs
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=SelriVia local CA" \
        -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
        -keyout $certs/ca.key -out $certs/ca.crt 2>/dev/null
    openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" -keyout $certs/localhost.key -out $certs/localhost.csr 2>/dev/null
    printf "subjectAltName=DNS:localhost\nbasicConstraints=CA:FALSE\nkeyUsage=digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth\n" > $certs/localhost.ext
    openssl x509 -req -in $certs/localhost.csr -CA $certs/ca.crt -CAkey $certs/ca.key -CAcreateserial -days 825 \
        -extfile $certs/localhost.ext -out $certs/localhost.crt 2>/dev/null
    rm -f /usr/local/share/ca-certificates/selrivia-ca.crt
fi
if ! cmp -s $certs/ca.crt /usr/local/share/ca-certificates/selrivia-ca.crt; then
    cp $certs/ca.crt /usr/local/share/ca-certificates/selrivia-ca.crt
    update-ca-certificates >/dev/null
fi

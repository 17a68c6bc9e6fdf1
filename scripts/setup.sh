#!/bin/bash
# Installs what SelriVia, its stand-ins and its tests need on Debian (run as root).
set -e
packages="mono-devel libmono-system-windows-forms4.0-cil ca-certificates-mono xvfb xauth locales"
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

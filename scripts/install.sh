#!/bin/bash
# プログラムとテストに必要なパッケージを入れる
set -e
pkgs="mono-devel libmono-system-windows-forms4.0-cil libmono-ldap4.0-cil samba ldap-utils xvfb xauth fonts-ipafont-gothic"
if ! dpkg -s $pkgs >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $pkgs >/dev/null
fi

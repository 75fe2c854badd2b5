#!/bin/bash
# Samba AD DC (Debian のパッケージ) を作って起動する。動いていればそのまま使う。
set -e
. "$(dirname "$0")/env.sh"
answers() {
    ldapsearch -x -H ldap://127.0.0.1 -D "$ADW_LDAP_USER" -w "$ADW_LDAP_PASSWORD" \
        -b "DC=example,DC=local" -s base dn >/dev/null 2>&1
}
answers && exit 0
if [ ! -f "$ADW_DC_DIR/etc/smb.conf" ]; then
    rm -rf "$ADW_DC_DIR"
    samba-tool domain provision --targetdir="$ADW_DC_DIR" --realm=EXAMPLE.LOCAL --domain=EXAMPLE \
        --server-role=dc --dns-backend=NONE --adminpass="$ADW_LDAP_PASSWORD" \
        --option="server services = ldap" --option="interfaces = lo" \
        --option="bind interfaces only = yes" >"$ADW_DC_DIR.provision.log" 2>&1 || { tail -20 "$ADW_DC_DIR.provision.log" >&2; exit 1; }
    sed -i 's/^\[global\]/[global]\n\tldap server require strong auth = no/' "$ADW_DC_DIR/etc/smb.conf"
fi
pkill -f "samba -s $ADW_DC_DIR/etc/smb.conf" || true
setsid samba -s "$ADW_DC_DIR/etc/smb.conf" -i -M single >"$ADW_DC_DIR/samba.log" 2>&1 < /dev/null &
for i in $(seq 1 60); do
    answers && exit 0
    sleep 1
done
echo "DC did not answer" >&2
tail -20 "$ADW_DC_DIR/samba.log" >&2
exit 1

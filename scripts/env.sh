# 共通の設定: DCの場所と資格情報、プログラムを動かす環境 (source して使う)
export ADW_DC_DIR="${ADW_DC_DIR:-/var/tmp/adw-samba}"
export ADW_LDAP_SERVER="${ADW_LDAP_SERVER:-localhost}"
export ADW_LDAP_USER="${ADW_LDAP_USER:-Administrator@example.local}"
export ADW_LDAP_PASSWORD="${ADW_LDAP_PASSWORD:-Adw-Passw0rd1}"
export LANG=ja_JP.UTF-8 TZ=Asia/Tokyo MONO_IOMAP=all

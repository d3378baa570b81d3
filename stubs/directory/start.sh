#!/bin/sh
# Stand-in for Active Directory: starts OpenLDAP's slapd on ldap://127.0.0.1:PORT with a fresh
# database built from sample-data.ldif, and prints where it listens.
# Usage: start.sh PORT [STATE_DIR]   (STATE_DIR defaults to /tmp/ssis-ldap-directory-PORT)
set -e
PORT="$1"
[ -n "$PORT" ] || { echo "usage: $0 PORT [STATE_DIR]" >&2; exit 2; }
HERE="$(cd "$(dirname "$0")" && pwd)"
STATE="${2:-/tmp/ssis-ldap-directory-$PORT}"
URL="ldap://127.0.0.1:$PORT"

"$HERE/stop.sh" "$STATE" >/dev/null 2>&1 || true
rm -rf "$STATE/db"
mkdir -p "$STATE/db"
STATE="$(cd "$STATE" && pwd)"

# Debian's msuser.schema defines no matching rules, so no filter could match its attributes (such as
# sAMAccountName or lDAPDisplayName), unlike in Active Directory: a copy gets the equality rule of
# each attribute's syntax, and the string syntaxes their substring rule.
sed -e "s/SYNTAX '1.3.6.1.4.1.1466.115.121.1.12'/EQUALITY distinguishedNameMatch &/" \
    -e "s/SYNTAX '1.3.6.1.4.1.1466.115.121.1.15'/EQUALITY caseIgnoreMatch SUBSTR caseIgnoreSubstringsMatch &/" \
    -e "s/SYNTAX '1.3.6.1.4.1.1466.115.121.1.24'/EQUALITY generalizedTimeMatch &/" \
    -e "s/SYNTAX '1.3.6.1.4.1.1466.115.121.1.26'/EQUALITY caseIgnoreIA5Match SUBSTR caseIgnoreIA5SubstringsMatch &/" \
    -e "s/SYNTAX '\(1.3.6.1.4.1.1466.115.121.1.27\|MSADlargeInteger\)'/EQUALITY integerMatch &/" \
    -e "s/SYNTAX '1.3.6.1.4.1.1466.115.121.1.38'/EQUALITY objectIdentifierMatch &/" \
    -e "s/SYNTAX '\(1.3.6.1.4.1.1466.115.121.1.40\|MSADdnWithOctetString\|MSADdnWithString\|MSADsecDesc\)'/EQUALITY octetStringMatch &/" \
    -e "s/SYNTAX '\(1.3.6.1.4.1.1466.115.121.1.44\|MSADcis\|MSADtelex\)'/EQUALITY caseIgnoreMatch SUBSTR caseIgnoreSubstringsMatch &/" \
    -e "s/SYNTAX '1.3.6.1.4.1.1466.115.121.1.7'/EQUALITY booleanMatch &/" \
    /etc/ldap/schema/msuser.schema > "$STATE/msuser.schema"

cat > "$STATE/slapd.conf" <<CONF
include /etc/ldap/schema/core.schema
include /etc/ldap/schema/cosine.schema
include /etc/ldap/schema/inetorgperson.schema
include /etc/ldap/schema/nis.schema
include $STATE/msuser.schema
include $HERE/ad-extra.schema
pidfile $STATE/slapd.pid
argsfile $STATE/slapd.args
modulepath /usr/lib/ldap
moduleload back_mdb
rootDSE $HERE/rootdse.ldif
loglevel none
# Anonymous reads are allowed everywhere (root DSE, cn=Subschema and the data).
access to * by * read

database mdb
maxsize 104857600
suffix "DC=example,DC=com"
rootdn "CN=admin,DC=example,DC=com"
rootpw admin-secret
directory $STATE/db
sizelimit unlimited
CONF

slapadd -q -f "$STATE/slapd.conf" -l "$HERE/sample-data.ldif" >"$STATE/slapadd.log" 2>&1 || { cat "$STATE/slapadd.log" >&2; exit 1; }
slapd -h "$URL/" -f "$STATE/slapd.conf" || { echo "slapd did not start" >&2; exit 1; }

i=0
until ldapsearch -x -H "$URL" -b "" -s base -LLL defaultNamingContext >/dev/null 2>&1; do
    i=$((i + 1))
    [ "$i" -lt 100 ] || { echo "slapd does not answer on $URL" >&2; exit 1; }
    sleep 0.1
done
echo "$URL"

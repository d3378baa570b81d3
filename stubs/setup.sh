#!/bin/sh
# Installs the Debian packages the build, the tests and the runs need: Mono (with Windows Forms and
# Novell.Directory.Ldap, which the System.DirectoryServices.Protocols stand-in uses), OpenLDAP's
# slapd and client tools (the Active Directory stand-in) and Xvfb (the editor's tests).
# Run as root (or through sudo). The dotnet SDK is expected to be installed already.
set -e
SUDO=""
[ "$(id -u)" -eq 0 ] || SUDO="sudo"
# slapd's package would otherwise ask for an admin password; the stand-in brings its own configuration.
echo "slapd slapd/no_configuration boolean true" | $SUDO debconf-set-selections
$SUDO env DEBIAN_FRONTEND=noninteractive apt-get update
$SUDO env DEBIAN_FRONTEND=noninteractive apt-get install -y \
    mono-devel libmono-system-windows-forms4.0-cil libmono-ldap4.0-cil slapd ldap-utils xvfb xauth
# The stand-in starts its own slapd on a port it is given: a packaged slapd service must not hold one.
if command -v service >/dev/null 2>&1; then $SUDO service slapd stop >/dev/null 2>&1 || true; fi

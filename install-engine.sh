#!/usr/bin/env bash
# Installs embedded Firebird 3.0 from Debian and the libfbembed.so link that the client loads in embedded mode.
set -e
apt-get update
apt-get install -y firebird3.0-server-core libfbclient2
ln -sf libfbclient.so.2 "/usr/lib/$(uname -m)-linux-gnu/libfbembed.so"

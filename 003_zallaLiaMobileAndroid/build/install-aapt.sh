#!/bin/sh
# Installs Debian's aapt and the framework resources it links against (run as root before building 003).
set -e
apt-get update && apt-get install -y aapt android-framework-res

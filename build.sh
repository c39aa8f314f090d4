#!/bin/bash
# Installs what the suite needs here (Debian packages), builds everything into bin/ and runs all tests.
set -eo pipefail
cd "$(dirname "$0")"
packages="mono-complete libgdiplus xvfb socat xdg-utils cups printer-driver-cups-pdf poppler-utils fonts-dejavu-core openbox gcc netcat-openbsd"
if ! dpkg -s $packages >/dev/null 2>&1; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $packages >/dev/null
fi
# The printer's stand-in: CUPS with cups-pdf as the default queue PDF; each job lands as a PDF in ~/PDF.
pgrep -x cupsd >/dev/null || cupsd
for i in $(seq 20); do lpstat -r >/dev/null 2>&1 && break; sleep 0.5; done
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -v cups-pdf:/ -E -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd 2>/dev/null
lpadmin -d PDF
dotnet build SparkleClient.sln -nologo -v q
# Two screens (the customer display's) and a window manager, as at the till; one test project at a time
# (each till's browser console takes port 1337).
xvfb-run -a -s "+xinerama -screen 0 1024x768x24 -screen 1 800x600x24" \
  bash -c 'openbox >/dev/null 2>&1 & dotnet test SparkleClient.sln --no-build -nologo -m:1' 2>&1 | tee /tmp/sparkle-test.log
# One closing line for CI: N passed, N failed
grep -oE '(Failed|Passed): +[0-9]+' /tmp/sparkle-test.log | awk '/Passed/ {p += $2} /Failed/ {f += $2} END {print p " passed, " f " failed"}'

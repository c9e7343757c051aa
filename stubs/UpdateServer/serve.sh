#!/usr/bin/env bash
# Stand-in for the maker's update server: serves version.xml and Updater.zip, which holds the stand-in
# updater (out/Updater.exe, built with the rest), on 127.0.0.1:8735, where the cashier's App.config
# points. A version file given as the first argument replaces the one beside this script.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
www=$(mktemp -d)
cp "${1:-$here/version.xml}" "$www/version.xml"
(cd "$here/../../out" && python3 -m zipfile -c "$www/Updater.zip" Updater.exe)
exec python3 -m http.server 8735 --bind 127.0.0.1 --directory "$www"

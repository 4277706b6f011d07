#!/bin/sh
# Stand-in for the product's update site, a web server that is not part of this project: serves
# a folder over HTTP on this machine only. The folder holds latest.txt (one line: the file name of
# the newest installer package) and that package beside it.
# Usage: serve.sh <folder> [port]   (port 0 picks a free one; the first line printed names it)
exec python3 -u -m http.server --bind 127.0.0.1 --directory "$1" "${2:-8000}"

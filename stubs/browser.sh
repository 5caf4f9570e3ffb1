#!/bin/sh
# Stand-in for the browser. Debian's Mono 6.8 runs no xdg-open for Process.Start(url): it runs the
# URL itself as a program, looked up from the current folder. The start and the link's test put this
# file at that path; it records the URL it is opened as in $TMPDIR/opened-urls.txt (default /tmp).
echo "$0" >> "${TMPDIR:-/tmp}/opened-urls.txt"
echo "Browser stand-in opened $0"

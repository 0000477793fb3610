#!/usr/bin/env bash
# Starts Debian's apache2 with mod_dav (httpd.conf beside this file) on 127.0.0.1 over a new temp folder.
# Usage: start.sh [port]   (default 18080). Prints the run folder: files are served from <run>/root,
# apache2's pid is in <run>/apache2.pid (stop it with: kill $(cat <run>/apache2.pid)).
set -euo pipefail
export DAV_PORT="${1:-18080}"
export DAV_RUN="$(mktemp -d)"
mkdir -p "$DAV_RUN/root" "$DAV_RUN/lock"
chmod 755 "$DAV_RUN"
if [ "$(id -u)" = 0 ]; then chown -R www-data:www-data "$DAV_RUN"; fi
/usr/sbin/apache2 -f "$(cd "$(dirname "$0")" && pwd)/httpd.conf" -k start
for _ in $(seq 50); do
    if [ -s "$DAV_RUN/apache2.pid" ] && (exec 3<>"/dev/tcp/127.0.0.1/$DAV_PORT") 2>/dev/null; then echo "$DAV_RUN"; exit 0; fi
    sleep 0.1
done
cat "$DAV_RUN/error.log" >&2
exit 1

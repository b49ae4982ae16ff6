#!/usr/bin/env bash
# The Box stand-in for the tests and for a run (README "Box jobs"), as root: points api.box.com,
# upload.box.net and www.box.com at 127.0.0.1, starts stubs/box/server.py on 127.0.0.1:443 for as
# long as the calling shell lives, trusts its CA for Mono under $HOME and registers the stand-in
# browser in HKCR\htmlfile\shell\open\command (Mono keeps ClassesRoot in its machine registry).
set -euo pipefail
cd "$(dirname "$0")/.."
for name in api.box.com upload.box.net www.box.com; do
  grep -q "[[:space:]]$name\$" /etc/hosts || echo "127.0.0.1 $name" >> /etc/hosts
done
dir=${BOX_STAND_IN_DIR:-/tmp/box-stand-in}
mkdir -p "$dir"
python3 stubs/box/server.py serve --while-pid $PPID "$@" > "$dir/server.log" 2>&1 &
for i in $(seq 50); do grep -q "Box stand-in on" "$dir/server.log" && break; sleep 0.2; done
grep -q "Box stand-in on" "$dir/server.log" || { cat "$dir/server.log"; exit 1; }
cert-sync --quiet --user "$dir/ca.crt"
key=${MONO_REGISTRY_PATH:-/etc/mono/registry}/ClassesRoot/htmlfile/shell/open/command
mkdir -p "$key"
printf '<values>\n<value name=""\ntype="string">&quot;%s&quot; -nomerge &quot;%%1&quot;</value>\n</values>\n' \
  "$PWD/stubs/box/browser.py" > "$key/values.xml"

#!/usr/bin/env bash
# Installs what is missing (Mono from Debian's packages, Azurite from npm), starts Azurite on
# 127.0.0.1 with its default ports and a temporary data folder, builds and runs the tests
# ("run.sh test") or the example with the given messages ("run.sh example hello world"), and
# stops Azurite again.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || [ ! -e /usr/lib/mono/4.5/System.Data.Services.Client.dll ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-devel libmono-system-data-services-client4.0-cil >/dev/null
fi
azurite_dir="$HOME/.cache/azurite-3.35.0"
[ -x "$azurite_dir/node_modules/.bin/azurite" ] || npm install --prefix "$azurite_dir" --no-audit --no-fund azurite@3.35.0 >/dev/null
data=$(mktemp -d)
"$azurite_dir/node_modules/.bin/azurite" --silent --disableTelemetry --location "$data" \
    --blobHost 127.0.0.1 --queueHost 127.0.0.1 --tableHost 127.0.0.1 >"$data/azurite.log" 2>&1 &
azurite_pid=$!
trap 'kill $azurite_pid; wait $azurite_pid 2>/dev/null; rm -rf "$data"' EXIT
for port in 10001 10002; do
    for i in $(seq 60); do (echo >/dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 1; done
done
case "$1" in
    test)
        dotnet test tests
        ;;
    example)
        dotnet build example -nologo >"$data/build.log" || { cat "$data/build.log"; exit 1; }
        mono example/bin/Debug/net48/CloudTraceExample.exe "${@:2}"
        ;;
esac

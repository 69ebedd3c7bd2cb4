#!/usr/bin/env bash
# Starts the services the program and the tests need, on this machine, and stops them when the calling
# script exits: the cloud stand-in (stubs/Cloud) on 127.0.0.1:8000, Azure blob storage (Azurite from npm, blob
# service only) on 127.0.0.1:10000 with the app's containers. Sourced by run-tests.sh and start.sh after the build.
cd "$(dirname "${BASH_SOURCE[0]}")"
services_pids=()
stop_services() { for pid in "${services_pids[@]}" $(cat ${TMPDIR:-/tmp}/lanvino-azurite.pid 2>/dev/null); do kill "$pid" 2>/dev/null; done; rm -f ${TMPDIR:-/tmp}/lanvino-azurite.pid; }
rm -f ${TMPDIR:-/tmp}/lanvino-azurite.pid
trap stop_services EXIT
wait_port() { for _ in $(seq 1 100); do (echo > "/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0; sleep 0.2; done; echo "port $1 did not open" >&2; return 1; }

# The PDF reports are written in DejaVu Sans, which PdfSharpCore finds among the system fonts.
[ -f /usr/share/fonts/truetype/dejavu/DejaVuSans.ttf ] ||
    { apt-get update && apt-get install -y fonts-dejavu-core; } > ${TMPDIR:-/tmp}/lanvino-apt.log 2>&1

dotnet stubs/Cloud/bin/Debug/net10.0/Cloud.dll --urls http://127.0.0.1:8000 > ${TMPDIR:-/tmp}/lanvino-cloud.log 2>&1 &
services_pids+=($!)
wait_port 8000

# Azurite keeps its blobs in a new ${TMPDIR:-/tmp}/lanvino-azurite; its pid is in ${TMPDIR:-/tmp}/lanvino-azurite.pid (a test stops and
# restarts it). npm installs it into node_modules here, which git ignores.
azurite=3.37.0
grep -qs "\"version\": \"$azurite\"" node_modules/azurite/package.json ||
    npm install --no-save --no-audit --no-fund --prefix "$PWD" "azurite@$azurite" > ${TMPDIR:-/tmp}/lanvino-npm.log 2>&1
rm -rf ${TMPDIR:-/tmp}/lanvino-azurite
"$PWD/node_modules/.bin/azurite-blob" --blobHost 127.0.0.1 --blobPort 10000 --location ${TMPDIR:-/tmp}/lanvino-azurite --silent \
    --loose --skipApiVersionCheck --disableTelemetry > ${TMPDIR:-/tmp}/lanvino-azurite.log 2>&1 &
echo $! > ${TMPDIR:-/tmp}/lanvino-azurite.pid
wait_port 10000
# Creates container $1 (public blob read if $2 = blob), signed with the development storage's well-known key.
azurite_container() {
    local date key sig access=() canon=
    date=$(TZ=GMT date '+%a, %d %b %Y %H:%M:%S GMT')
    [ -n "$2" ] && access=(-H "x-ms-blob-public-access: $2") && canon="x-ms-blob-public-access:$2\n"
    key=$(echo Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw== | base64 -d | od -An -tx1 | tr -d ' \n')
    sig=$(printf "PUT\n\n\n\n\n\n\n\n\n\n\n\n${canon}x-ms-date:$date\nx-ms-version:2018-03-28\n/devstoreaccount1/devstoreaccount1/$1\nrestype:container" |
        openssl dgst -sha256 -mac HMAC -macopt "hexkey:$key" -binary | base64 -w0)
    curl -s -o /dev/null -X PUT "http://127.0.0.1:10000/devstoreaccount1/$1?restype=container" "${access[@]}" \
        -H "x-ms-date: $date" -H "x-ms-version: 2018-03-28" -H "Authorization: SharedKey devstoreaccount1:$sig"
}
azurite_container test-images blob
azurite_container backup-xamarin

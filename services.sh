#!/usr/bin/env bash
# Starts the services the program and the tests need, on this machine, and stops them when the calling
# script exits: the cloud stand-in (stubs/Cloud) on 127.0.0.1:8000. Sourced by run-tests.sh and start.sh
# after the build.
cd "$(dirname "${BASH_SOURCE[0]}")"
services_pids=()
stop_services() { for pid in "${services_pids[@]}"; do kill "$pid" 2>/dev/null; done; }
trap stop_services EXIT
wait_port() { for _ in $(seq 1 100); do (echo > "/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0; sleep 0.2; done; echo "port $1 did not open" >&2; return 1; }

dotnet stubs/Cloud/bin/Debug/net10.0/Cloud.dll --urls http://127.0.0.1:8000 > /tmp/lanvino-cloud.log 2>&1 &
services_pids+=($!)
wait_port 8000

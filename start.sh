#!/usr/bin/env bash
# Builds, starts the services, then the program in the Local environment against them; options go to the head.
set -e
cd "$(dirname "$0")"
dotnet build LanviNo.sln -nologo -v q
source services.sh
dotnet SharedCode/src/LanviNo/Headless/bin/Debug/net10.0/LanviNo.Headless.dll --env Local --server 127.0.0.1 "$@"

#!/usr/bin/env bash
# Builds the two stand-ins and registers this folder as the server's in Mono's registry, as the
# server's installer does on Windows.
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -Wall -o KERNEL32.dll kernel32.c
gcc -shared -fPIC -Wall -Wl,-soname,MDUSER.dll -o MDUSER.dll mduser.c
key="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software/alt-n technologies/mdaemon"
mkdir -p "$key"
printf '<values>\n<value name="AppPath" type="string">%s/</value>\n</values>\n' "$PWD" > "$key/values.xml"

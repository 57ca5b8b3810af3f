#!/bin/sh
# Starts the built Installer.exe under Mono on the stand-ins of stubs/, with its switches:
# the stand-in Windows folder ($WINDOWS_DIR, else stubs/windows) is the folder it runs in and
# holds its registry.
set -e
stubs=$(cd "$(dirname "$0")" && pwd)
win=$(cd "${WINDOWS_DIR:-$stubs/windows}" && pwd)
cfg=${XDG_CONFIG_HOME:-$HOME/.config}
mkdir -p "$win/\\inf" "$cfg/Northwind/UsbDriverInstaller"
# Mono looks up \pnputil.exe on PATH, then starts it as /pnputil.exe in that folder.
chmod +x "$stubs"/bin/*.exe
ln -sf pnputil.exe "$stubs/bin/\\pnputil.exe"
# devcon.exe is written as one file named ...\Northwind\UsbDriverInstaller\devcon.exe, and
# Mono starts it with its backslashes turned into slashes.
ln -sf "$cfg\\Northwind\\UsbDriverInstaller\\devcon.exe" "$cfg/Northwind/UsbDriverInstaller/devcon.exe"
cd "$win"
PATH="$stubs/bin:$PATH" MONO_REGISTRY_PATH="$win/registry" exec mono "$stubs/../src/bin/Debug/net48/Installer.exe" "$@"

#!/usr/bin/env bash
# Builds the program and starts it with the stand-ins of this folder: the CPAP device on a
# pseudo-terminal and the compliance service on 127.0.0.1:8765 (also the internet check's proxy),
# which URLpointer.txt and http_proxy point the program at, and the browser (browser.sh, placed
# where Mono looks for the sign-up URL). The device and the service stop when the window closes.
set -e
cd "$(dirname "$0")/.."
cc -shared -fPIC -o stubs/ptyshim.so stubs/ptyshim.c -ldl
dotnet build src -o build -v q -nologo
url=$(sed -n 's/.*"SignUp".*<value>\(.*\)<\/value>.*/\1/p' src/Properties/Resources.resx)
mkdir -p "build/$(dirname "$url")" && cp stubs/browser.sh "build/$url"
cp -n stubs/service.json /tmp/transync-service.json || true
python3 stubs/cpap_device.py stubs/device.json & device=$!
python3 stubs/compliance_service.py 8765 /tmp/transync-service.json & service=$!
trap 'kill $device $service' EXIT
echo "http://127.0.0.1:8765/deviceevents" > /usr/share/URLpointer.txt
echo "The service stand-in keeps its data in /tmp/transync-service.json; the log is /usr/share/TranSyncLog.txt"
sleep 1
export MONO_IOMAP=all LD_PRELOAD=$PWD/stubs/ptyshim.so http_proxy=http://127.0.0.1:8765
cd build
if [ -n "$DISPLAY" ]; then mono TranSyncDesktop.exe; else xvfb-run -a mono TranSyncDesktop.exe; fi

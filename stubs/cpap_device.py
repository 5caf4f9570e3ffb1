#!/usr/bin/env python3
"""Stand-in for the CPAP machine on its USB-serial cable (a device that can't be had here).

Opens a pseudo-terminal, registers it in Mono's registry (MONO_REGISTRY_PATH, default
/etc/mono/registry) as HKLM\\HARDWARE\\DEVICEMAP\\SERIALCOMM \\Device\\Silabser0, and answers the
commands of CPAPSerialClass from the data file given on its command line: one line "<code> [param]"
and CR in, one line "55 <values>" and CR out. A command it has no data for gets 86 (CPAP_CMDREJECT).
Usage: cpap_device.py DATA.json"""
import json, os, pty, signal, sys, tty

data = json.load(open(sys.argv[1]))
records = data.get("events")
answers = {
    "BA": data.get("serial"),
    "A3": data.get("pressure_goal"),
    "AB": data.get("clinician_config") and " ".join(map(str, data["clinician_config"])),
    "A8": records is not None and len(records) * 10,
}

master, slave = pty.openpty()
tty.setraw(slave)
key = os.path.join(os.environ.get("MONO_REGISTRY_PATH", "/etc/mono/registry"),
                   "LocalMachine", "hardware", "devicemap", "serialcomm")
os.makedirs(key, exist_ok=True)
values = os.path.join(key, "values.xml")
with open(values, "w") as f:
    f.write('<values><value name="\\Device\\Silabser0" type="string">%s</value></values>\n'
            % os.ttyname(slave))
signal.signal(signal.SIGTERM, lambda *a: sys.exit(0))
print("CPAP device stand-in on", os.ttyname(slave), flush=True)

try:
    line = b""
    while True:
        line += os.read(master, 256)
        while b"\r" in line:
            request, line = line.split(b"\r", 1)
            code, _, param = request.decode().strip().partition(" ")
            answer = answers.get(code)
            if code == "A9" and records is not None and param.isdigit() and int(param) // 10 < len(records):
                answer = records[int(param) // 10]
            os.write(master, ("55 %s\r" % answer if answer not in (None, False) else "86\r").encode())
finally:
    os.remove(values)

#!/usr/bin/env python3
"""Stand-in for the compliance web service (a server that can't be had here), and for the
internet check: bound to 127.0.0.1, it serves POST <root>/fetch and <root>/post with a JSON
DeviceInfo, and, named as the HTTP proxy in http_proxy, answers the check's GET with 200.
Its data (accounts, events stored per serial number) is the JSON file given on its command line,
rewritten on each post. Usage: compliance_service.py PORT DATA.json"""
import json, sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlsplit

port, path = int(sys.argv[1]), sys.argv[2]


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body, kind="text/plain"):
        body = body.encode()
        self.send_response(status)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        self.answer(200, "online")

    def do_POST(self):
        info = json.loads(self.rfile.read(int(self.headers["Content-Length"])))
        data = json.load(open(path))
        if info.get("EmailAddress") not in data["accounts"]:
            return self.answer(400, "No account for this email address")
        events = data["events"].setdefault(info["SerialNumber"], [])
        action = urlsplit(self.path).path.rsplit("/", 1)[-1]
        if action == "fetch":
            self.answer(200, json.dumps(dict(info, Events=events)), "application/json")
        elif action == "post":
            events.extend(info["Events"])
            json.dump(data, open(path, "w"), indent=2)
            self.answer(200, "OK")
        else:
            self.answer(404, "Not found")


server = HTTPServer(("127.0.0.1", port), Handler)
print("Compliance service stand-in on 127.0.0.1:%d" % port, flush=True)
server.serve_forever()

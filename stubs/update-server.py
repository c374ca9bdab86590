#!/usr/bin/env python3
"""Stand-in for the plug-in's update server at cadai-updates.example, which can't be had here.

The setup program reaches it as an HTTP proxy (http_proxy, or WebRequest.DefaultWebProxy in the
tests), so a request line names the whole URL. It serves:
  GET /aicad/version.json  a manifest with the payload's version (its version.txt) and packageUrl
  GET /aicad/app.zip       a zip of the payload folder as it is when asked
Anything else is 404; a CONNECT (the https attempt) is refused at once, so the program falls back
to http as its own code does.

Usage: python3 stubs/update-server.py [PORT (8080)] [PAYLOAD FOLDER (stubs/app)]
"""
import io
import json
import os
import sys
import zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit

PAYLOAD = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "app")


def package():
    buffer = io.BytesIO()
    with zipfile.ZipFile(buffer, "w", zipfile.ZIP_DEFLATED) as archive:
        for folder, _, names in os.walk(PAYLOAD):
            for name in names:
                path = os.path.join(folder, name)
                archive.write(path, os.path.relpath(path, PAYLOAD).replace(os.sep, "/"))
    return buffer.getvalue()


def manifest():
    with open(os.path.join(PAYLOAD, "version.txt"), encoding="utf-8") as f:
        version = f.read().strip()
    return json.dumps({"version": version, "packageUrl": "http://cadai-updates.example/aicad/app.zip"}).encode()


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        path = urlsplit(self.path).path
        if path == "/aicad/version.json":
            self.answer(200, "application/json", manifest())
        elif path == "/aicad/app.zip":
            self.answer(200, "application/zip", package())
        else:
            self.answer(404, "text/plain", b"not found")

    def do_CONNECT(self):
        self.answer(502, "text/plain", b"https is not served here")

    def answer(self, status, kind, body):
        self.send_response(status)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.send_header("Connection", "close")
        self.end_headers()
        self.wfile.write(body)
        self.close_connection = True


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8080
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()

#!/usr/bin/env python3
# Stand-in for the web sites that Fast Flip, Programmable Web APIs and RSS Tips download from
# (fastflip.googlelabs.com, www.programmableweb.com, www.onliner.by), which can't be had here.
# Serves stubs/web/<host>/<path> on 127.0.0.1, to proxy requests (absolute URL) and plain ones (Host header).
# Usage: python3 stubs/web/serve.py [port]   (8080 by default)
import mimetypes
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit

ROOT = os.path.dirname(os.path.abspath(__file__))


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        host = url.hostname or self.headers.get('Host', '').split(':')[0]
        path = os.path.join(ROOT, host, url.path.lstrip('/'))
        if os.path.isdir(path):
            path = os.path.join(path, 'index.html')
        if not os.path.isfile(path):
            self.send_error(404)
            return
        with open(path, 'rb') as f:
            body = f.read()
        self.send_response(200)
        self.send_header('Content-Type', mimetypes.guess_type(path)[0] or 'application/octet-stream')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)


ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1]) if len(sys.argv) > 1 else 8080), Handler).serve_forever()

#!/usr/bin/env python3
# Stand-in for the "xixicache" HTTP cache service that XXProvider calls: GET manager/get?k=,
# manager/set?k=&v=&e= (e: lifetime in seconds) and manager/del?k=. A miss answers 404.
# Usage: xixicache.py HOST PORT
import sys
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

store = {}


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        key = query.get("k", "")
        if url.path == "/manager/set":
            store[key] = (query.get("v", ""), time.time() + int(query.get("e") or 0))
            self.answer(200, "ok")
        elif url.path == "/manager/del":
            self.answer(200 if store.pop(key, None) else 404, "")
        elif url.path == "/manager/get" and key in store and store[key][1] > time.time():
            self.answer(200, store[key][0])
        else:
            store.pop(key, None)
            self.answer(404, "")

    def answer(self, status, body):
        data = body.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


ThreadingHTTPServer((sys.argv[1], int(sys.argv[2])), Handler).serve_forever()

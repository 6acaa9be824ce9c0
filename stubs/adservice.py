#!/usr/bin/env python3
"""Stand-in for the ad service that Evlabex.Network talks to; the service itself is not rebuilt here.

    python3 stubs/adservice.py --appkey KEY --ads stubs/ads.json [--port PORT] --cert FILE --key FILE

It listens on 127.0.0.1 and is reached as an HTTP proxy (http_proxy=http://127.0.0.1:PORT), since the code's
base URL is fixed; HTTPS comes through CONNECT and is served with the certificate and key given (by default
$STUB_CERT and $STUB_KEY, which stubs/broker.sh makes for *.adserver.example). It checks each POST's sign as
RequestInfoBase makes it, with the app key it is started with, and answers {"code":..,"message":..,"payload":..}.
It prints "listening PORT" once, then one JSON line for each status report and each GET that it records."""
import argparse
import hashlib
import json
import os
import re
import ssl
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit


def md5(text):
    return hashlib.md5(text.encode("utf-8")).hexdigest()


lock = threading.Lock()


def record(**entry):
    with lock:
        print(json.dumps(entry, ensure_ascii=False), flush=True)


class Handler(BaseHTTPRequestHandler):
    def log_message(self, *args):
        pass

    def reply(self, body, content_type="application/json; charset=utf-8"):
        data = body.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_CONNECT(self):
        self.send_response(200, "Connection established")
        self.end_headers()
        self.request = tls.wrap_socket(self.request, server_side=True)
        self.setup()
        self.close_connection = False

    def do_GET(self):
        record(method="GET", url=self.path)
        self.reply("ok", "text/plain")

    def do_POST(self):
        url = urlsplit(self.path)
        query = {key: values[0] for key, values in parse_qs(url.query, keep_blank_values=True).items()}
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        payload = parse_qs(body, keep_blank_values=True).get("payload", [body])[0]
        signed = "appid={}&appkey={}&payload={}&sequence={}&timestamp={}&uuid={}&version={}".format(
            query.get("appid", ""), args.appkey, payload, query.get("sequence", ""), query.get("timestamp", ""),
            query.get("uuid", ""), query.get("version", ""))
        if md5(signed) != query.get("sign"):
            return self.answer(1001, "bad sign", None)
        request = json.loads(payload)
        if url.path == "/device/register.shtml":
            uuid = md5(request.get("app-id", "") + "/" + request.get("device-name", ""))
            product_key = re.sub("[^a-z0-9]", "", request.get("app-id", "").lower())
            return self.answer(0, "ok", {"device-uuid": uuid, "device-secret": md5(args.appkey + uuid),
                                         "topic-productkey": product_key,
                                         "topic-subcommand": "/{}/{}/user/command".format(product_key, uuid)})
        if url.path == "/ad/list.shtml":
            with open(args.ads, encoding="utf-8") as ads:
                return self.answer(0, "ok", {"ad-list": json.load(ads), "template-id": request.get("template-id", 0)})
        if url.path == "/ad/download/status.shtml":
            record(method="POST", action="status", uuid=query.get("uuid", ""), status=request.get("status-data"))
            return self.answer(0, "ok", None)
        self.answer(404, "unknown action " + url.path, None)

    def answer(self, code, message, payload):
        self.reply(json.dumps({"code": code, "message": message, "payload": payload}))


parser = argparse.ArgumentParser()
parser.add_argument("--appkey", required=True)
parser.add_argument("--ads", required=True)
parser.add_argument("--port", type=int, default=0)
parser.add_argument("--cert", default=os.environ.get("STUB_CERT"))
parser.add_argument("--key", default=os.environ.get("STUB_KEY"))
args = parser.parse_args()
tls = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
tls.load_cert_chain(args.cert, args.key)
server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
print("listening", server.server_address[1], flush=True)
server.serve_forever()

#!/usr/bin/env python3
"""Stand-in for the ShareFile REST API (https://{subdomain}.sf-api.com/sf/v3) and its upload
storage (the chunk URI an upload start returns), for the ShareFile component's tests (stubs/sharefile).

It keeps items (folders and files with their content) and access controls in memory and answers
the calls the ShareFile engine makes for its jobs:
  POST  /sf/v3/Items(id)/Upload?method=standard|streamed&fileName&fileSize&overwrite   -> {"ChunkUri": ...}
  POST  <ChunkUri>?fmt=json[&index&byteOffset&hash&finish&filehash]   (raw body; MD5 hashes checked)
  GET   /sf/v3/Items(id), /sf/v3/Items(id)/Children, /sf/v3/Items(id)/Download
  GET   /sf/v3/Items(id)/AccessControls
  PATCH /sf/v3/Items(id)/AccessControls?recursive=true|false   (the access control of the body's principal)
Every request needs "Authorization: Bearer <token>" (--token). At start the account holds the
folder "fo-docs" (Documents) with the subfolder "fo-sub" (Sub), and one access control of the
principal "u-ann" on each (view only).

It serves TLS with a certificate it makes at start (openssl, CN *.sf-api.com). A connection may
first ask "CONNECT host:port" (as through an HTTP proxy); TLS then starts on the same connection.

  sfapi.py [--port 0] [--token sf-token]      prints "PORT <n>" once it listens on 127.0.0.1
"""
import argparse
import hashlib
import json
import os
import re
import shutil
import socket
import ssl
import subprocess
import tempfile
import threading
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, urlsplit

LOCK = threading.Lock()
ITEMS = {}       # id -> {"id", "name", "type": "folder"|"file", "parent", "data": bytes}
ACL = {}         # (item id, principal id) -> flags
UPLOADS = {}     # token -> {"parent", "name", "size", "method", "overwrite", "data": bytearray, "next": 0}
FLAGS = ("CanUpload", "CanDownload", "CanView", "CanDelete", "CanManagePermissions", "NotifyOnUpload", "NotifyOnDownload")


class ApiError(Exception):
    def __init__(self, status, code, message):
        super().__init__(message)
        self.status, self.code, self.message = status, code, message


def seed():
    ITEMS["fo-docs"] = {"id": "fo-docs", "name": "Documents", "type": "folder", "parent": "", "data": b""}
    ITEMS["fo-sub"] = {"id": "fo-sub", "name": "Sub", "type": "folder", "parent": "fo-docs", "data": b""}
    for item in ("fo-docs", "fo-sub"):
        ACL[(item, "u-ann")] = {f: f == "CanView" for f in FLAGS}


def item_json(item):
    j = {"Id": item["id"], "Name": item["name"], "FileName": item["name"],
         "odata.type": "ShareFile.Api.Models." + ("Folder" if item["type"] == "folder" else "File"),
         "Parent": {"Id": item["parent"]}}
    if item["type"] == "file":
        j["FileSizeBytes"] = len(item["data"])
        j["Hash"] = hashlib.md5(item["data"]).hexdigest()
    return j


def acl_json(item_id, principal, flags):
    j = {"Id": "principalid=%s,itemid=%s" % (principal, item_id), "Principal": {"Id": principal}}
    j.update(flags)
    return j


def descendants(item_id):
    found = [i for i in ITEMS.values() if i["parent"] == item_id]
    for child in list(found):
        found += descendants(child["id"])
    return found


def get_item(item_id):
    item = ITEMS.get(item_id)
    if item is None:
        raise ApiError(404, "NotFound", "Item not found")
    return item


def flag(value):
    return value is True or str(value).lower() == "true"


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    server_version = "sfapi-stub"

    def log_message(self, fmt, *args):
        pass

    def reply(self, status, body, content_type="application/json"):
        data = body if isinstance(body, bytes) else json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(data)

    def handle_any(self):
        length = int(self.headers.get("Content-Length") or 0)
        body = self.rfile.read(length) if length else b""
        url = urlsplit(self.path)
        query = dict(parse_qsl(url.query, keep_blank_values=True))
        try:
            if self.headers.get("Authorization", "") != "Bearer " + ARGS.token:
                raise ApiError(401, "Unauthorized", "Authorization required")
            with LOCK:
                status, answer = self.route(self.command, url.path, query, body)
            if isinstance(answer, bytes):
                self.reply(status, answer, "application/octet-stream")
            else:
                self.reply(status, answer)
        except ApiError as e:
            self.reply(e.status, {"code": e.code, "message": {"lang": "en-US", "value": e.message}})

    do_GET = do_POST = do_PATCH = do_DELETE = do_HEAD = handle_any

    def route(self, method, path, query, body):
        m = re.fullmatch(r"/sf/v3/Items\(([^)]*)\)(?:/(\w+))?", path)
        if m:
            item_id, action = m.group(1), m.group(2) or ""
            if method == "GET" and action == "":
                return 200, item_json(get_item(item_id))
            if method == "GET" and action == "Children":
                get_item(item_id)
                kids = [item_json(i) for i in ITEMS.values() if i["parent"] == item_id]
                return 200, {"odata.count": len(kids), "value": kids}
            if method == "GET" and action == "Download":
                item = get_item(item_id)
                if item["type"] != "file":
                    raise ApiError(400, "BadRequest", "Not a file")
                return 200, item["data"]
            if method == "POST" and action == "Upload":
                return self.upload_start(get_item(item_id), query)
            if method == "GET" and action == "AccessControls":
                get_item(item_id)
                entries = [acl_json(i, p, f) for (i, p), f in sorted(ACL.items()) if i == item_id]
                return 200, {"odata.count": len(entries), "value": entries}
            if method == "PATCH" and action == "AccessControls":
                return self.update_access(get_item(item_id), query, body)
        m = re.fullmatch(r"/sf/v3/upload/([0-9a-f]+)", path)
        if m and method == "POST":
            return self.upload_chunk(m.group(1), query, body)
        raise ApiError(404, "NotFound", "No such resource: %s %s" % (method, path))

    def upload_start(self, folder, query):
        if folder["type"] != "folder":
            raise ApiError(400, "BadRequest", "The parent is not a folder")
        name = query.get("fileName", "")
        if not name:
            raise ApiError(400, "BadRequest", "fileName is required")
        token = uuid.uuid4().hex
        UPLOADS[token] = {"parent": folder["id"], "name": name, "size": int(query.get("fileSize") or -1),
                          "method": query.get("method", "standard"), "overwrite": flag(query.get("overwrite")),
                          "data": bytearray(), "next": 0}
        host = self.headers.get("Host", "127.0.0.1")
        return 200, {"Method": UPLOADS[token]["method"], "ChunkUri": "https://%s/sf/v3/upload/%s" % (host, token)}

    def upload_chunk(self, token, query, body):
        up = UPLOADS.get(token)
        if up is None:
            raise ApiError(404, "NotFound", "Unknown upload")
        if "index" in query:   # streamed: chunks in order, each with its offset and MD5
            if int(query["index"]) != up["next"] or int(query.get("byteOffset", -1)) != len(up["data"]):
                raise ApiError(400, "BadRequest", "Chunk out of order")
            if query.get("hash", "").lower() != hashlib.md5(body).hexdigest():
                raise ApiError(400, "BadRequest", "Chunk hash mismatch")
            up["data"] += body
            up["next"] += 1
            if not flag(query.get("finish")):
                return 200, {}
            if query.get("filehash", "").lower() != hashlib.md5(bytes(up["data"])).hexdigest():
                raise ApiError(400, "BadRequest", "File hash mismatch")
        else:
            up["data"] += body
        del UPLOADS[token]
        if up["size"] >= 0 and up["size"] != len(up["data"]):
            raise ApiError(400, "BadRequest", "Size mismatch: %d announced, %d sent" % (up["size"], len(up["data"])))
        same = [i for i in ITEMS.values() if i["parent"] == up["parent"] and i["name"] == up["name"]]
        if same and not up["overwrite"]:
            raise ApiError(409, "Conflict", "An item with this name exists")
        item = same[0] if same else {"id": "fi" + uuid.uuid4().hex[:10], "name": up["name"], "type": "file", "parent": up["parent"]}
        item["data"] = bytes(up["data"])
        ITEMS[item["id"]] = item
        return 200, {"odata.count": 1, "value": [item_json(item) | {"id": item["id"]}]}

    def update_access(self, item, query, body):
        try:
            entry = json.loads(body or b"{}")
        except ValueError:
            raise ApiError(400, "BadRequest", "Invalid JSON")
        principal = (entry.get("Principal") or {}).get("Id", "")
        if not principal:
            raise ApiError(400, "BadRequest", "Principal is required")
        flags = {f: flag(entry.get(f, False)) for f in FLAGS}
        targets = [item] + (descendants(item["id"]) if flag(query.get("recursive")) else [])
        for t in targets:
            if t["type"] == "folder":
                ACL[(t["id"], principal)] = dict(flags)
        return 200, acl_json(item["id"], principal, flags)


class Server(ThreadingHTTPServer):
    daemon_threads = True

    def finish_request(self, request, client_address):
        # An HTTP proxy's CONNECT first, when asked; then TLS on the same connection.
        try:
            first = request.recv(1, socket.MSG_PEEK)
            if first and first[0] != 0x16:
                head = b""
                while b"\r\n\r\n" not in head:
                    chunk = request.recv(1)
                    if not chunk:
                        return
                    head += chunk
                if not head.upper().startswith(b"CONNECT "):
                    request.sendall(b"HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\n\r\n")
                    return
                request.sendall(b"HTTP/1.1 200 Connection established\r\n\r\n")
            request = CONTEXT.wrap_socket(request, server_side=True)
        except (OSError, ssl.SSLError):
            return
        super().finish_request(request, client_address)


def make_certificate(directory):
    cert, key = os.path.join(directory, "sf.pem"), os.path.join(directory, "sf.key")
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "30",
                    "-subj", "/CN=*.sf-api.com", "-addext", "subjectAltName=DNS:*.sf-api.com,DNS:localhost,IP:127.0.0.1",
                    "-keyout", key, "-out", cert], check=True, capture_output=True)
    return cert, key


def main():
    global ARGS, CONTEXT
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=0)
    parser.add_argument("--token", default="sf-token")
    ARGS = parser.parse_args()
    directory = tempfile.mkdtemp(prefix="sfapi-")
    try:
        cert, key = make_certificate(directory)
        CONTEXT = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        CONTEXT.load_cert_chain(cert, key)
    finally:
        shutil.rmtree(directory, ignore_errors=True)
    seed()
    server = Server(("127.0.0.1", ARGS.port), Handler)
    print("PORT %d" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()

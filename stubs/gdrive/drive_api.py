#!/usr/bin/env python3
"""Stand-in for the Google Drive v3 API (and Google's OAuth token endpoint) on 127.0.0.1, Python
standard library only. It stores what it is sent, in memory: files and folders (metadata, content,
parents, trash), resumable upload sessions, permissions, revisions, the change log, shared drives and
the about record. Requests need "Authorization: Bearer <token>" with the token given on the command
line or one its /token endpoint issued.

    python3 drive_api.py PORT TOKEN      prints "listening PORT" when ready
"""
import json, sys, threading, time, uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs

FOLDER = "application/vnd.google-apps.folder"
lock = threading.Lock()
tokens = set()
refresh_tokens = {}
files = {"root": {"id": "root", "name": "My Drive", "mimeType": FOLDER, "parents": [], "trashed": False,
                  "starred": False, "description": "", "createdTime": "", "modifiedTime": ""}}
content = {}
revisions = {}
permissions = {}
drives = {}
changes = []
uploads = {}
about = {"user": {"displayName": "Stand-in User", "emailAddress": "user@127.0.0.1", "permissionId": "p-owner"},
         "storageQuota": {"limit": str(15 * 1024 ** 3)}}


def now():
    return time.strftime("%Y-%m-%dT%H:%M:%S.000Z", time.gmtime())


def new_id():
    return uuid.uuid4().hex[:16]


def log_change(file_id, removed=False, drive_id=None):
    changes.append({"kind": "drive#change", "changeType": "drive" if drive_id else "file", "fileId": file_id,
                    "driveId": drive_id or "", "removed": removed, "time": now()})


def public(f):
    out = dict(f)
    if f["mimeType"] != FOLDER:
        out["size"] = str(len(content.get(f["id"], b"")))
    return out


def matches(f, q):
    """The query terms the clients send: 'id' in parents, trashed = true|false, name = 'x', mimeType = 'x', joined by and/or."""
    if not q:
        return True
    for clause in q.split(" and "):
        clause = clause.strip()
        alternatives = [a.strip().strip("()") for a in clause.split(" or ")]
        ok = False
        for a in alternatives:
            if a.endswith(" in parents"):
                ok |= a[:-len(" in parents")].strip().strip("'") in f["parents"]
            elif a.startswith("trashed"):
                ok |= f["trashed"] == (a.split("=")[1].strip() == "true")
            elif "=" in a:
                field, value = [x.strip() for x in a.split("=", 1)]
                ok |= str(f.get(field, "")) == value.strip("'")
        if not ok:
            return False
    return True


def page(items, query, key):
    size = int(query.get("pageSize", ["100"])[0])
    start = int(query.get("pageToken", ["0"])[0] or 0)
    body = {key: items[start:start + size]}
    if start + size < len(items):
        body["nextPageToken"] = str(start + size)
    return body


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, *args):
        pass

    def reply(self, status, body=None, headers=None, raw=None, ctype="application/json"):
        data = raw if raw is not None else (b"" if body is None else json.dumps(body).encode())
        self.send_response(status)
        for k, v in (headers or {}).items():
            self.send_header(k, v)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def error(self, status, message):
        self.reply(status, {"error": {"code": status, "message": message}})

    def body(self):
        n = int(self.headers.get("Content-Length") or 0)
        return self.rfile.read(n) if n else b""

    def handle_any(self, method):
        url = urlsplit(self.path)
        query = parse_qs(url.query, keep_blank_values=True)
        data = self.body()
        parts = [p for p in url.path.split("/") if p]
        with lock:
            if parts == ["token"] and method == "POST":
                return self.token(data)
            auth = self.headers.get("Authorization", "")
            if not auth.startswith("Bearer ") or auth[7:] not in tokens:
                return self.error(401, "Invalid Credentials")
            if parts[:3] == ["upload", "drive", "v3"]:
                return self.upload(method, parts[3:], query, data)
            if parts[:2] != ["drive", "v3"]:
                return self.error(404, "Not found: " + url.path)
            return self.api(method, parts[2:], query, data)

    def token(self, data):
        form = parse_qs(data.decode())
        grant = form.get("grant_type", [""])[0]
        if grant == "authorization_code" and form.get("code", [""])[0]:
            refresh = "r-" + new_id()
        elif grant == "refresh_token" and form.get("refresh_token", [""])[0] in refresh_tokens:
            refresh = form["refresh_token"][0]
        else:
            return self.reply(400, {"error": "invalid_grant"})
        access = "a-" + new_id()
        tokens.add(access)
        refresh_tokens[refresh] = access
        self.reply(200, {"access_token": access, "token_type": "Bearer", "expires_in": 3600, "refresh_token": refresh})

    # ---- /upload/drive/v3/files[/id] and the session URLs ----
    def upload(self, method, rest, query, data):
        if "upload_id" in query:
            return self.upload_chunk(query["upload_id"][0], data)
        meta = json.loads(data or b"{}")
        file_id = rest[1] if len(rest) > 1 else None
        if file_id and file_id not in files:
            return self.error(404, "File not found: " + file_id)
        if query.get("uploadType", [""])[0] != "resumable":
            return self.error(400, "Only resumable uploads are served")
        sid = new_id()
        total = int(self.headers.get("X-Upload-Content-Length") or 0)
        uploads[sid] = {"meta": meta, "fileId": file_id, "data": b"", "total": total,
                        "type": self.headers.get("X-Upload-Content-Type", "")}
        host = self.headers.get("Host")
        self.reply(200, headers={"Location": "http://%s/upload/drive/v3/files?uploadType=resumable&upload_id=%s" % (host, sid)})

    def upload_chunk(self, sid, data):
        s = uploads.get(sid)
        if s is None:
            return self.error(404, "No such upload session")
        rng = self.headers.get("Content-Range", "")
        if rng.startswith("bytes */"):
            got = len(s["data"])
            return self.reply(308, headers={"Range": "bytes=0-%d" % (got - 1)} if got else {})
        start = 0
        if rng.startswith("bytes "):
            start = int(rng[6:].split("-")[0])
            s["total"] = int(rng.split("/")[1])
        if start != len(s["data"]):
            return self.error(400, "Chunk starts at %d, the session has %d bytes" % (start, len(s["data"])))
        s["data"] += data
        if s["total"] and len(s["data"]) < s["total"]:
            return self.reply(308, headers={"Range": "bytes=0-%d" % (len(s["data"]) - 1)})
        del uploads[sid]
        meta = s["meta"]
        if s["type"] and "mimeType" not in meta:
            meta["mimeType"] = s["type"]
        f = self.create(meta) if s["fileId"] is None else self.patch(s["fileId"], meta, {})
        self.store(f["id"], s["data"])
        self.reply(200, public(f))

    def store(self, file_id, data):
        content[file_id] = data
        revisions.setdefault(file_id, []).append({"id": str(len(revisions.get(file_id, [])) + 1), "modifiedTime": now(),
                                                 "size": str(len(data)), "mimeType": files[file_id]["mimeType"],
                                                 "originalFilename": files[file_id]["name"], "data": data})
        log_change(file_id)

    def create(self, meta):
        fid = new_id()
        f = {"id": fid, "name": meta.get("name", "Untitled"), "mimeType": meta.get("mimeType") or "application/octet-stream",
             "parents": meta.get("parents") or ["root"], "trashed": False, "starred": bool(meta.get("starred", False)),
             "description": meta.get("description", ""), "createdTime": meta.get("createdTime") or now(),
             "modifiedTime": meta.get("modifiedTime") or now()}
        files[fid] = f
        permissions[fid] = [{"id": "p-owner", "type": "user", "role": "owner", "emailAddress": about["user"]["emailAddress"]}]
        log_change(fid)
        return f

    def patch(self, fid, meta, query):
        f = files[fid]
        for k in ("name", "mimeType", "description", "starred", "trashed", "modifiedTime", "copyRequiresWriterPermission"):
            if k in meta:
                f[k] = meta[k]
        add = [p for p in query.get("addParents", [""])[0].split(",") if p]
        remove = [p for p in query.get("removeParents", [""])[0].split(",") if p]
        f["parents"] = [p for p in f["parents"] if p not in remove] + [p for p in add if p not in f["parents"]]
        if "modifiedTime" not in meta:
            f["modifiedTime"] = now()
        log_change(fid)
        return f

    # ---- /drive/v3/... ----
    def api(self, method, parts, query, data):
        meta = json.loads(data) if data.strip() else {}
        head = parts[0] if parts else ""
        if head == "about" and method == "GET":
            used = sum(len(c) for c in content.values())
            trash = sum(len(content.get(i, b"")) for i, f in files.items() if f["trashed"])
            body = json.loads(json.dumps(about))
            body["storageQuota"].update({"usage": str(used), "usageInDrive": str(used), "usageInDriveTrash": str(trash)})
            return self.reply(200, body)
        if head == "changes":
            if parts[1:] == ["startPageToken"]:
                return self.reply(200, {"startPageToken": str(len(changes))})
            start = int(query.get("pageToken", ["0"])[0])
            size = int(query.get("pageSize", ["100"])[0])
            items = []
            for ch in changes[start:start + size]:
                item = {k: v for k, v in ch.items() if v != ""}
                if ch["fileId"] in files and not ch["removed"]:
                    item["file"] = public(files[ch["fileId"]])
                items.append(item)
            body = {"changes": items}
            if start + size < len(changes):
                body["nextPageToken"] = str(start + size)
            else:
                body["newStartPageToken"] = str(len(changes))
            return self.reply(200, body)
        if head == "drives":
            return self.drives(method, parts[1:], query, meta)
        if head != "files":
            return self.error(404, "Not found")
        rest = parts[1:]
        if not rest:
            if method == "GET":
                q = query.get("q", [""])[0]
                drive = query.get("driveId", [""])[0]
                items = [public(f) for i, f in files.items() if i != "root" and matches(f, q)
                         and (not drive or drive in f["parents"])]
                return self.reply(200, page(items, query, "files"))
            if method == "POST":
                f = self.create(meta)
                return self.reply(200, public(f))
        if rest == ["trash"] and method == "DELETE":
            for i in [i for i, f in files.items() if f["trashed"]]:
                self.remove(i)
            return self.reply(204)
        fid = rest[0]
        sub = rest[1:]
        if sub[:1] == ["permissions"] and fid in drives:   # a shared drive's members
            return self.permissions(method, fid, sub[1:], meta)
        if fid not in files:
            return self.error(404, "File not found: " + fid)
        if not sub:
            if method == "GET":
                if query.get("alt", [""])[0] == "media":
                    return self.media(fid)
                return self.reply(200, public(files[fid]))
            if method == "PATCH":
                return self.reply(200, public(self.patch(fid, meta, query)))
            if method == "DELETE":
                self.remove(fid)
                return self.reply(204)
        if sub == ["copy"] and method == "POST":
            src = files[fid]
            f = self.create({"name": meta.get("name", src["name"]), "mimeType": src["mimeType"],
                             "parents": meta.get("parents") or src["parents"], "description": src["description"]})
            if fid in content:
                self.store(f["id"], content[fid])
            return self.reply(200, public(f))
        if sub == ["export"] and method == "GET":
            return self.reply(200, raw=content.get(fid, b""), ctype=query.get("mimeType", ["application/octet-stream"])[0])
        if sub[:1] == ["permissions"]:
            return self.permissions(method, fid, sub[1:], meta)
        if sub[:1] == ["revisions"]:
            revs = revisions.get(fid, [])
            if len(sub) == 1 and method == "GET":
                return self.reply(200, {"revisions": [{k: v for k, v in r.items() if k != "data"} for r in revs]})
            rev = [r for r in revs if r["id"] == sub[1]]
            if not rev:
                return self.error(404, "Revision not found")
            if method == "DELETE":
                revs.remove(rev[0])
                return self.reply(204)
            if method == "GET" and query.get("alt", [""])[0] == "media":
                return self.reply(200, raw=rev[0]["data"], ctype="application/octet-stream")
            return self.reply(200, {k: v for k, v in rev[0].items() if k != "data"})
        return self.error(400, "Unsupported request")

    def media(self, fid):
        data = content.get(fid, b"")
        rng = self.headers.get("Range", "")
        if rng.startswith("bytes="):
            start = int(rng[6:].split("-")[0])
            return self.reply(206, raw=data[start:], ctype=files[fid]["mimeType"],
                              headers={"Content-Range": "bytes %d-%d/%d" % (start, len(data) - 1, len(data))})
        return self.reply(200, raw=data, ctype=files[fid]["mimeType"])

    def remove(self, fid):
        for child in [i for i, f in files.items() if fid in f["parents"]]:
            self.remove(child)
        files.pop(fid, None)
        content.pop(fid, None)
        log_change(fid, removed=True)

    def permissions(self, method, owner_id, rest, meta):
        perms = permissions.setdefault(owner_id, [])
        if not rest:
            if method == "GET":
                return self.reply(200, {"permissions": perms})
            if method == "POST":
                p = {"id": "p-" + new_id(), "type": meta.get("type", "user"), "role": meta.get("role", "reader")}
                for k in ("emailAddress", "domain", "allowFileDiscovery"):
                    if k in meta:
                        p[k] = meta[k]
                perms.append(p)
                log_change(owner_id)
                return self.reply(200, p)
        found = [p for p in perms if p["id"] == rest[0]]
        if not found:
            return self.error(404, "Permission not found: " + rest[0])
        if method == "GET":
            return self.reply(200, found[0])
        if method == "PATCH":
            found[0]["role"] = meta.get("role", found[0]["role"])
            return self.reply(200, found[0])
        if method == "DELETE":
            perms.remove(found[0])
            return self.reply(204)
        return self.error(400, "Unsupported request")

    def drives(self, method, rest, query, meta):
        if not rest:
            if method == "GET":
                return self.reply(200, page(list(drives.values()), query, "drives"))
            if method == "POST":
                rid = query.get("requestId", [""])[0]
                if not rid:
                    return self.error(400, "requestId is required")
                for d in drives.values():
                    if d["requestId"] == rid:
                        return self.error(409, "A shared drive with this requestId exists")
                did = "d-" + new_id()
                drives[did] = {"id": did, "name": meta.get("name", ""), "createdTime": now(), "hidden": False,
                               "restrictions": {}, "requestId": rid}
                permissions[did] = [{"id": "p-owner", "type": "user", "role": "organizer", "emailAddress": about["user"]["emailAddress"]}]
                log_change(did, drive_id=did)
                return self.reply(200, drives[did])
        did = rest[0]
        if did not in drives:
            return self.error(404, "Shared drive not found: " + did)
        d = drives[did]
        if rest[1:] in (["hide"], ["unhide"]) and method == "POST":
            d["hidden"] = rest[1] == "hide"
            return self.reply(200, d)
        if method == "GET":
            return self.reply(200, d)
        if method == "PATCH":
            if "name" in meta:
                d["name"] = meta["name"]
            d["restrictions"].update(meta.get("restrictions", {}))
            log_change(did, drive_id=did)
            return self.reply(200, d)
        if method == "DELETE":
            del drives[did]
            log_change(did, removed=True, drive_id=did)
            return self.reply(204)
        return self.error(400, "Unsupported request")

    def do_GET(self): self.handle_any("GET")
    def do_POST(self): self.handle_any("POST")
    def do_PUT(self): self.handle_any("PUT")
    def do_PATCH(self): self.handle_any("PATCH")
    def do_DELETE(self): self.handle_any("DELETE")


if __name__ == "__main__":
    port = int(sys.argv[1])
    tokens.add(sys.argv[2])
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print("listening %d" % port, flush=True)
    server.serve_forever()

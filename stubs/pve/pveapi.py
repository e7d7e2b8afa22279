#!/usr/bin/python3
"""Stand-in Proxmox VE host (stubs/pve): stands in for the Proxmox VE HTTPS API (pveproxy,
https://<host>:8006/api2/json/...) with the endpoints the RalraVel agent calls, answered from
the host state of pvestate.py. Tasks run at once and are then "stopped" with their exit status.

  pveapi.py --port 8006 --user pvetest --cert pve-ssl.pem --key pve-ssl.key [--pidfile f] [--run-as u]
The password is read from the environment variable PVESTUB_PASSWORD. Started as root with
--run-as, it drops to that user after loading the certificate and binding the port. The host
state is reset on every start.
"""
import argparse
import base64
import hashlib
import json
import os
import pwd
import re
import secrets
import ssl
import threading
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, unquote, urlsplit

import pvestate as pve
from pvestate import NODE, PVEError

ARGS = None
TICKETS = {}                   # ticket -> {"user", "csrf", "time"}
TICKETS_LOCK = threading.Lock()
TICKET_LIFETIME = 2 * 3600
FINGERPRINT = ""


def login(st, body):
    user, realm = body.get("username", ""), body.get("realm", "pam")
    if "@" in user:
        user, realm = user.split("@", 1)
    password = body.get("password", "")
    with TICKETS_LOCK:
        old = TICKETS.get(password)
        renew = old is not None and old["user"] == f"{user}@{realm}" and time.time() - old["time"] < TICKET_LIFETIME
        if user != ARGS.user or realm != "pam" or not (password == os.environ.get("PVESTUB_PASSWORD") or renew):
            raise PVEError("authentication failure", 401)
        now = int(time.time())
        ticket = f"PVE:{user}@pam:{now:08X}::" + base64.b64encode(secrets.token_bytes(96)).decode()
        csrf = f"{now:08X}:" + base64.b64encode(secrets.token_bytes(20)).decode().rstrip("=")
        TICKETS[ticket] = {"user": f"{user}@pam", "csrf": csrf, "time": now}
    return {"username": f"{user}@pam", "ticket": ticket, "CSRFPreventionToken": csrf,
            "cap": {"vms": {"VM.Audit": 1, "VM.Snapshot": 1, "VM.Allocate": 1, "VM.Config.Disk": 1}}}


def version(st, body):
    return {"version": "8.2.4", "release": "8.2", "repoid": "faa83925"}


def cluster_status(st, body):
    return [{"type": "node", "id": f"node/{NODE}", "name": NODE, "ip": "127.0.0.1", "level": "",
             "local": 1, "nodeid": 0, "online": 1}]


def nodes(st, body):
    fs = os.statvfs(pve.ROOT)
    page = os.sysconf("SC_PAGE_SIZE")
    with open("/proc/uptime") as f:
        uptime = int(float(f.read().split()[0]))
    return [{"node": NODE, "id": f"node/{NODE}", "type": "node", "status": "online", "level": "",
             "cpu": round(os.getloadavg()[0] / os.cpu_count(), 4), "maxcpu": os.cpu_count(),
             "mem": page * (os.sysconf("SC_PHYS_PAGES") - os.sysconf("SC_AVPHYS_PAGES")),
             "maxmem": page * os.sysconf("SC_PHYS_PAGES"),
             "disk": (fs.f_blocks - fs.f_bfree) * fs.f_frsize, "maxdisk": fs.f_blocks * fs.f_frsize,
             "uptime": uptime, "ssl_fingerprint": FINGERPRINT}]


def digest(obj):
    return hashlib.sha1(json.dumps(obj, sort_keys=True).encode()).hexdigest()


def storage_entry(st, sid):
    s = pve.storage_cfg(st, sid)
    return dict({k: v for k, v in s.items() if not k.startswith("_")}, storage=sid, digest=digest(st["storage"]))


def storage_list(st, body):
    return [storage_entry(st, sid) for sid in st["storage"]]


def storage_get(st, body, sid):
    return storage_entry(st, sid)


def storage_status(st, body, node, sid):
    s = pve.storage_cfg(st, sid)
    if s["type"] == "dir":
        fs = os.statvfs(s["path"])
        total, avail = fs.f_blocks * fs.f_frsize, fs.f_bavail * fs.f_frsize
        used = total - fs.f_bfree * fs.f_frsize
    else:
        files = [pve.volume(st, sid, v)["file"] for v in pve.volumes(st, sid)]
        used = sum(os.path.getsize(f) if s["type"] == "lvm" else pve.allocated(f) for f in files)
        total, avail = s["_total"], s["_total"] - used
    return {"type": s["type"], "content": s["content"], "active": 1, "enabled": 1, "shared": 0,
            "total": total, "used": used, "avail": avail}


def volume_entry(st, sid, volname):
    v = pve.existing_volume(st, sid, volname)
    size = os.path.getsize(v["file"])
    return {"path": v["path"], "size": size, "format": v["format"], "notes": "",
            "used": size if pve.storage_cfg(st, sid)["type"] == "lvm" else pve.allocated(v["file"])}


def storage_content(st, body, node, sid):
    out = []
    for volname in pve.volumes(st, sid):
        e = volume_entry(st, sid, volname)
        m = pve.VM_DISK.match(volname.split("/")[-1])
        out.append(dict(volid=f"{sid}:{volname}", content="iso" if volname.startswith("iso/") else "images",
                        format=e["format"], size=e["size"], used=e["used"], **({"vmid": int(m.group(1))} if m else {})))
    return out


def volume_info(st, body, node, sid, volname):
    if volname.startswith(sid + ":"):
        volname = volname[len(sid) + 1:]
    return volume_entry(st, sid, volname)


def get_vm(st, vmid):
    if vmid not in st["vms"]:
        raise PVEError(f"Configuration file 'nodes/{NODE}/qemu-server/{vmid}.conf' does not exist")
    return st["vms"][vmid]


def vm_summary(st, vmid):
    vm = get_vm(st, vmid)
    c = vm["config"]
    running = vm["status"] == "running"
    disks = list(pve.vm_disks(c))
    maxdisk = 0
    if disks:
        f = pve.volume(st, disks[0][1], disks[0][2])["file"]
        maxdisk = os.path.getsize(f) if os.path.isfile(f) else 0
    maxmem = int(c.get("memory", 512)) * pve.MiB
    return {"vmid": int(vmid), "name": c.get("name", f"VM {vmid}"), "status": vm["status"],
            "cpus": int(c.get("cores", 1)) * int(c.get("sockets", 1)), "cpu": 0.01 if running else 0,
            "maxmem": maxmem, "mem": maxmem // 3 if running else 0, "maxdisk": maxdisk, "disk": 0,
            "uptime": int(time.time()) - vm["started"] if running else 0,
            "netin": 0, "netout": 0, "diskread": 0, "diskwrite": 0}


def vm_list(st, body, node):
    return [vm_summary(st, vmid) for vmid in sorted(st["vms"], key=int)]


def vm_status(st, body, node, vmid):
    vm = get_vm(st, vmid)
    out = dict(vm_summary(st, vmid), qmpstatus=vm["qmpstatus"], ha={"managed": 0})
    if pve.agent_enabled(vm["config"]):
        out["agent"] = 1
    return out


def vm_config(st, body, node, vmid):
    c = get_vm(st, vmid)["config"]
    return dict(c, digest=digest(c))


def next_id(st, body):
    vmid = 100
    while str(vmid) in st["vms"]:
        vmid += 1
    return str(vmid)


def task(st, kind, vmid, work):
    """Runs work() as the task kind on vmid; returns its UPID. A PVEError becomes the task's exit status."""
    now = int(time.time())
    upid = f"UPID:{NODE}:{os.getpid():08X}:{secrets.randbelow(1 << 31):08X}:{now:08X}:{kind}:{vmid}:{ARGS.user}@pam:"
    try:
        work()
        exitstatus = "OK"
    except PVEError as e:
        exitstatus = str(e)
    st["tasks"][upid] = {"upid": upid, "node": NODE, "pid": os.getpid(), "pstart": 0, "starttime": now,
                         "type": kind, "id": str(vmid), "user": f"{ARGS.user}@pam",
                         "status": "stopped", "exitstatus": exitstatus}
    return upid


def check_disks(st, config):
    for key, sid, volname in pve.vm_disks(config):
        pve.existing_volume(st, sid, volname)


def vm_create(st, body, node):
    vmid = str(body.get("vmid", ""))
    if not re.match(r"^[1-9]\d{2,8}$", vmid):
        raise PVEError("Parameter verification failed. vmid: property is missing or invalid", 400)
    if vmid in st["vms"]:
        raise PVEError(f"unable to create VM {vmid} - VM {vmid} already exists on node '{NODE}'")
    config = {k: v for k, v in body.items() if k not in ("node", "vmid", "start")}

    def work():
        check_disks(st, config)
        st["vms"][vmid] = {"config": config, "status": "stopped", "qmpstatus": "stopped", "frozen": False,
                           "started": 0, "snapshots": {}}
    return task(st, "qmcreate", vmid, work)


def vm_set_config(st, body, node, vmid):
    config = get_vm(st, vmid)["config"]
    changes = {k: v for k, v in body.items() if k not in ("node", "vmid", "digest", "delete", "background_delay")}
    delete = [k for k in str(body.get("delete", "")).split(",") if k]

    def work():
        check_disks(st, changes)
        for k in delete:
            config.pop(k, None)
        attached = {pve.disk_volid(v) for k, v in changes.items() if pve.DISK_KEY.match(k)}
        for k in [k for k, v in config.items() if k.startswith("unused") and pve.disk_volid(v) in attached]:
            del config[k]
        config.update(changes)
    return task(st, "qmconfig", vmid, work)


def snapshot_list(st, body, node, vmid):
    vm = get_vm(st, vmid)
    out = [dict(s, name=n) for n, s in vm["snapshots"].items()]
    return out + [{"name": "current", "description": "You are here!", "running": int(vm["status"] == "running"),
                   **({"parent": vm["config"]["parent"]} if "parent" in vm["config"] else {})}]


def snapshot_create(st, body, node, vmid):
    vm = get_vm(st, vmid)
    name = str(body.get("snapname", ""))
    if not re.match(r"^[a-zA-Z][a-zA-Z0-9_-]{1,39}$", name):
        raise PVEError("Parameter verification failed. snapname: invalid configuration ID", 400)

    def work():
        if name in vm["snapshots"]:
            raise PVEError(f"snapshot name '{name}' already used")
        for key, sid, volname in pve.vm_disks(vm["config"]):
            if pve.storage_cfg(st, sid)["type"] == "zfspool":
                pve.zfs_snapshot(st, sid, volname, name)
        snap = {"snaptime": int(time.time()), "description": str(body.get("description", "")), "vmstate": 0}
        if "parent" in vm["config"]:
            snap["parent"] = vm["config"]["parent"]
        vm["snapshots"][name] = snap
        vm["config"]["parent"] = name
    return task(st, "qmsnapshot", vmid, work)


def snapshot_delete(st, body, node, vmid, name):
    vm = get_vm(st, vmid)

    def work():
        if name not in vm["snapshots"]:
            raise PVEError(f"snapshot '{name}' does not exist")
        for key, sid, volname in pve.vm_disks(vm["config"]):
            if pve.storage_cfg(st, sid)["type"] == "zfspool":
                pve.zfs_snapshot(st, sid, volname, name, remove=True)
        parent = vm["snapshots"].pop(name).get("parent")
        for holder in list(vm["snapshots"].values()) + [vm["config"]]:
            if holder.get("parent") == name:
                holder.pop("parent")
                if parent:
                    holder["parent"] = parent
    return task(st, "qmdelsnapshot", vmid, work)


def task_status(st, body, node, upid):
    if upid not in st["tasks"]:
        raise PVEError(f"no such task '{upid}'")
    return st["tasks"][upid]


VM = r"nodes/([^/]+)/qemu/(\d+)"
ROUTES = [(m, re.compile(p + "$"), f) for m, p, f in [
    ("POST", r"access/ticket", login),
    ("GET", r"version", version),
    ("GET", r"cluster/status", cluster_status),
    ("GET", r"cluster/nextid", next_id),
    ("GET", r"nodes", nodes),
    ("GET", r"storage", storage_list),
    ("GET", r"storage/([^/]+)", storage_get),
    ("GET", r"nodes/([^/]+)/storage/([^/]+)/status", storage_status),
    ("GET", r"nodes/([^/]+)/storage/([^/]+)/content", storage_content),
    ("GET", r"nodes/([^/]+)/storage/([^/]+)/content/(.+)", volume_info),
    ("GET", r"nodes/([^/]+)/qemu", vm_list),
    ("POST", r"nodes/([^/]+)/qemu", vm_create),
    ("GET", VM + r"/config", vm_config),
    ("POST", VM + r"/config", vm_set_config),
    ("GET", VM + r"/status/current", vm_status),
    ("GET", VM + r"/snapshot", snapshot_list),
    ("POST", VM + r"/snapshot", snapshot_create),
    ("DELETE", VM + r"/snapshot/([^/]+)", snapshot_delete),
    ("GET", r"nodes/([^/]+)/tasks/([^/]+)/status", task_status),
]]


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    server_version = "pve-api-daemon/3.0"

    def setup(self):
        self.request.do_handshake()
        super().setup()

    def do_GET(self):
        self.dispatch("GET")

    def do_POST(self):
        self.dispatch("POST")

    def do_DELETE(self):
        self.dispatch("DELETE")

    def body(self, url):
        params = dict(parse_qsl(url.query))
        raw = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if raw.strip():
            if "json" in self.headers.get("Content-Type", ""):
                data = json.loads(raw)
                if not isinstance(data, dict):
                    raise PVEError("JSON body must be an object", 400)
                params.update(data)
            else:
                params.update(parse_qsl(raw.decode()))
        return params

    def check_auth(self, method):
        cookies = dict(c.strip().split("=", 1) for c in self.headers.get("Cookie", "").split(";") if "=" in c)
        with TICKETS_LOCK:
            session = TICKETS.get(unquote(cookies.get("PVEAuthCookie", "")))
        if not session or time.time() - session["time"] > TICKET_LIFETIME:
            raise PVEError("No ticket", 401)
        if method != "GET" and self.headers.get("CSRFPreventionToken") != session["csrf"]:
            raise PVEError("Permission check failed (invalid csrf token)", 401)

    def dispatch(self, method):
        url = urlsplit(self.path)
        try:
            body = self.body(url)
            if not url.path.startswith("/api2/json/"):
                raise PVEError(f"Method '{method} {url.path}' not implemented", 501)
            path = url.path[len("/api2/json/"):].strip("/")
            for m, rx, fn in ROUTES:
                match = rx.match(path)
                if match and m == method:
                    break
            else:
                raise PVEError(f"Method '{method} /{path}' not implemented", 501)
            if fn is not login:
                self.check_auth(method)
            args = [unquote(g) for g in match.groups()]
            if path.startswith("nodes/") and args[0] != NODE:
                raise PVEError(f"no such cluster node '{args[0]}'", 500)
            with pve.state(write=method != "GET") as st:
                data = fn(st, body, *args)
            self.reply(200, "OK", {"data": data})
        except PVEError as e:
            self.reply(e.code, str(e), {"data": None, "message": str(e) + "\n"})
        except (ValueError, KeyError) as e:
            self.reply(400, "Parameter verification failed", {"data": None, "message": str(e) + "\n"})

    def reply(self, code, reason, obj):
        data = json.dumps(obj).encode()
        self.send_response(code, reason.splitlines()[0])
        self.send_header("Content-Type", "application/json;charset=UTF-8")
        self.send_header("Content-Length", str(len(data)))
        self.send_header("Cache-Control", "max-age=0")
        self.end_headers()
        self.wfile.write(data)


def main():
    global ARGS, FINGERPRINT
    p = argparse.ArgumentParser()
    for a in ("--port", "--user", "--cert", "--key"):
        p.add_argument(a, required=True)
    p.add_argument("--pidfile")
    p.add_argument("--run-as")
    ARGS = p.parse_args()
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    ctx.load_cert_chain(ARGS.cert, ARGS.key)
    with open(ARGS.cert) as f:
        der = ssl.PEM_cert_to_DER_cert(f.read())
    FINGERPRINT = ":".join(f"{b:02X}" for b in hashlib.sha256(der).digest())
    ThreadingHTTPServer.request_queue_size = 64
    server = ThreadingHTTPServer(("127.0.0.1", int(ARGS.port)), Handler)
    server.daemon_threads = True
    # The handshake runs in the request's thread, so one slow client does not hold the others.
    server.socket = ctx.wrap_socket(server.socket, server_side=True, do_handshake_on_connect=False)
    if ARGS.pidfile:
        with open(ARGS.pidfile, "w") as f:
            f.write(f"{os.getpid()}\n")
    if ARGS.run_as:
        pw = pwd.getpwnam(ARGS.run_as)
        os.setgroups([])
        os.setgid(pw.pw_gid)
        os.setuid(pw.pw_uid)
    pve.reset()
    print(f"pveapi: https://127.0.0.1:{ARGS.port}/api2/json/ for {ARGS.user}@pam, state {pve.STATE}", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()

"""Stand-in Proxmox VE host (stubs/pve): the host's own state, shared by the HTTPS API
(pveapi.py) and the stand-in commands (commands/qm, zfs, lvs, pvesm, blockdev).

It stands in for the cluster file system /etc/pve (VM configs, snapshots, storage.cfg, task
list) and for the storages themselves. VMs, storages and tasks are kept in ROOT/state.json,
read and written under a file lock. Volumes are ordinary files:
  lvm, lvmthin  DEV/<vgname>/<lvname>                    (reported path: the file itself)
  zfspool       ZVOL/<pool>/<name>, snapshots <name>@<snap>   (reported path: /dev/zvol/<pool>/<name>)
  dir           <path>/images/<vmid>/<file>, <path>/template/iso/<file>
so a volume exists when its file exists, whoever made it (the API, qm importdisk, zfs receive, scp).
"""
import contextlib
import fcntl
import json
import os
import random
import re
import shutil
import time

ROOT = "/srv/pvestub"
STATE = ROOT + "/state.json"
NODE = "pve"
DEV = ROOT + "/dev"
ZVOL = ROOT + "/zvol"
POOL = ROOT.strip("/") + "/zpool"      # ZFS pool dataset; mounted at "/" + POOL (= ROOT/zpool)
MiB = 1024 * 1024
GiB = 1024 * MiB

DISK_KEY = re.compile(r"^(ide\d|sata\d+|scsi\d+|virtio\d+|efidisk0|tpmstate0|unused\d+)$")
VM_DISK = re.compile(r"^vm-(\d+)-disk-(\d+)(\.\w+)?$")
PLAIN_NAME = re.compile(r"^[\w.+-]+$")


class PVEError(Exception):
    """An error the host reports: HTTP status for the API, message for both API and commands."""

    def __init__(self, msg, code=500):
        super().__init__(msg)
        self.code = code


@contextlib.contextmanager
def state(write=True):
    """The state under the lock; saved on leaving the block unless it raised."""
    with open(ROOT + "/state.lock", "a") as lock:
        fcntl.flock(lock, fcntl.LOCK_EX if write else fcntl.LOCK_SH)
        with open(STATE) as f:
            st = json.load(f)
        yield st
        if write:
            with open(STATE + ".tmp", "w") as f:
                json.dump(st, f, indent=1)
            os.replace(STATE + ".tmp", STATE)


def storage_cfg(st, sid):
    if sid not in st["storage"]:
        raise PVEError(f"storage '{sid}' does not exist")
    return st["storage"][sid]


def volume(st, sid, volname):
    """Where volume sid:volname lives: {path (as the host reports it), file, format}."""
    s = storage_cfg(st, sid)
    if s["type"] in ("lvm", "lvmthin", "zfspool"):
        if not PLAIN_NAME.match(volname):
            raise PVEError(f"unable to parse {s['type']} volume name '{volname}'")
        if s["type"] == "zfspool":
            return dict(path=f"/dev/zvol/{s['pool']}/{volname}", file=f"{ZVOL}/{s['pool']}/{volname}", format="raw")
        f = f"{DEV}/{s['vgname']}/{volname}"
        return dict(path=f, file=f, format="raw")
    if re.match(r"^\d+/[\w.+-]+$", volname):
        f = f"{s['path']}/images/{volname}"
    elif re.match(r"^iso/[\w.+-]+$", volname):
        f = f"{s['path']}/template/{volname}"
    else:
        raise PVEError(f"unable to parse directory volume name '{volname}'")
    ext = volname.rsplit(".", 1)[-1]
    return dict(path=f, file=f, format=ext if ext in ("qcow2", "vmdk", "iso") else "raw")


def existing_volume(st, sid, volname):
    v = volume(st, sid, volname)
    if not os.path.isfile(v["file"]):
        raise PVEError(f"volume '{sid}:{volname}' does not exist")
    return v


def volumes(st, sid):
    """Volume names present on storage sid."""
    s = storage_cfg(st, sid)

    def ls(d):
        return sorted(os.listdir(d)) if os.path.isdir(d) else []

    if s["type"] == "zfspool":
        return [n for n in ls(f"{ZVOL}/{s['pool']}") if "@" not in n]
    if s["type"] in ("lvm", "lvmthin"):
        return ls(f"{DEV}/{s['vgname']}")
    names = [f"{d}/{n}" for d in ls(s["path"] + "/images") for n in ls(f"{s['path']}/images/{d}")]
    return names + ["iso/" + n for n in ls(s["path"] + "/template/iso")]


def free_diskname(st, sid, vmid, ext=""):
    """Next vm-<vmid>-disk-<n> not used on storage sid (as Proxmox picks names)."""
    used = set()
    for n in volumes(st, sid):
        m = VM_DISK.match(n.split("/")[-1])
        if m and m.group(1) == str(vmid):
            used.add(int(m.group(2)))
    n = 0
    while n in used:
        n += 1
    name = f"vm-{vmid}-disk-{n}{ext}"
    return f"{vmid}/{name}" if storage_cfg(st, sid)["type"] == "dir" else name


def allocated(path):
    """Bytes a (possibly sparse) file really holds."""
    st = os.stat(path)
    return min(st.st_blocks * 512, st.st_size)


def disk_volid(value):
    """'local-lvm:vm-100-disk-0,size=8M' -> ('local-lvm', 'vm-100-disk-0'); None when no volume."""
    first = str(value).split(",")[0]
    return tuple(first.split(":", 1)) if ":" in first else None


def vm_disks(config):
    """(key, storage, volname) of the config's disks in use (CD-ROMs and unused<n> left out)."""
    for key, value in config.items():
        if DISK_KEY.match(key) and not key.startswith("unused") and "media=cdrom" not in str(value).split(","):
            v = disk_volid(value)
            if v:
                yield key, v[0], v[1]


def agent_enabled(config):
    a = str(config.get("agent", "0")).split(",")[0]
    return a in ("1", "enabled=1")


def zfs_snapshot(st, sid, volname, snap, remove=False):
    """Takes (or removes) the ZFS snapshot volname@snap as a copy of the zvol's file."""
    f = volume(st, sid, volname)["file"]
    if remove:
        if os.path.exists(f + "@" + snap):
            os.remove(f + "@" + snap)
    else:
        shutil.copyfile(f, f + "@" + snap)


# ---------------------------------------------------------------------------------------------
# The initial host: one node, five storages, three VMs, one snapshot.

STORAGES = {
    "local": {"type": "dir", "path": ROOT + "/storage/local", "content": "iso,vztmpl,backup"},
    "local-lvm": {"type": "lvmthin", "vgname": "pve", "thinpool": "data", "content": "rootdir,images", "_total": 64 * GiB},
    "lvm-thick": {"type": "lvm", "vgname": "vmdata", "content": "rootdir,images", "shared": 0, "_total": 32 * GiB},
    "local-zfs": {"type": "zfspool", "pool": POOL, "content": "images,rootdir", "sparse": 1, "_total": 48 * GiB},
    "vmstore": {"type": "dir", "path": ROOT + "/storage/vmstore", "content": "images,rootdir,backup"},
}


def base_config(name, ostype, memory, mac):
    return {"name": name, "ostype": ostype, "cores": 2, "sockets": 1, "memory": str(memory), "numa": 0,
            "cpu": "x86-64-v2-AES", "scsihw": "virtio-scsi-single",
            "net0": f"virtio={mac},bridge=vmbr0,firewall=1",
            "smbios1": f"uuid=5c1f6e2a-0000-4000-8000-00000000{mac[-2:]}00",
            "vmgenid": f"0b5d3f7e-0000-4000-8000-00000000{mac[-2:]}00",
            "meta": "creation-qemu=8.1.5,ctime=1718000000"}


VMS = {
    "100": dict(base_config("web01", "l26", 2048, "BC:24:11:00:01:00"), agent="1", onboot=1,
                boot="order=scsi0;ide2;net0",
                scsi0="local-lvm:vm-100-disk-0,iothread=1,size=8M",
                scsi1="lvm-thick:vm-100-disk-1,iothread=1,size=4M",
                sata0="local-zfs:vm-100-disk-2,size=12M",
                virtio0="vmstore:100/vm-100-disk-3.qcow2,size=16M",
                ide2="local:iso/debian-12.7.0-amd64-netinst.iso,media=cdrom,size=1M"),
    "101": dict(base_config("db01", "win10", 4096, "BC:24:11:00:01:01"),
                boot="order=scsi0;net0", scsi0="local-lvm:vm-101-disk-0,size=64M", ide2="none,media=cdrom"),
    "102": dict(base_config("test01", "l26", 1024, "BC:24:11:00:01:02"), agent="1",
                boot="order=scsi0", scsi0="local-zfs:vm-102-disk-0,size=8M",
                sata0="vmstore:102/vm-102-disk-1.raw,size=4M", parent="before-upgrade"),
}
RUNNING = ("100", "101")
SIZES = {"8M": 8 * MiB, "4M": 4 * MiB, "12M": 12 * MiB, "16M": 16 * MiB, "64M": 64 * MiB, "1M": MiB}


def fill(path, size, label):
    """A file of size bytes: a label, then pseudo-random MiBs (seeded by the label) and holes."""
    rnd = random.Random(label)
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, "wb") as f:
        for off in range(0, size, 2 * MiB):
            f.seek(off)
            f.write(rnd.randbytes(min(MiB, size - off)))
        f.truncate(size)
        f.seek(0)
        f.write(f"PVESTUB {label}\n".encode())


def reset():
    """Wipes ROOT's content and writes the initial host."""
    for n in os.listdir(ROOT):
        p = os.path.join(ROOT, n)
        shutil.rmtree(p) if os.path.isdir(p) and not os.path.islink(p) else os.remove(p)
    for d in (ROOT + "/storage/local/template/iso", ROOT + "/storage/vmstore/images", ROOT + "/zpool",
              f"{ZVOL}/{POOL}", DEV + "/pve", DEV + "/vmdata"):
        os.makedirs(d)
    open(ROOT + "/state.lock", "w").close()
    now = int(time.time())
    st = {"storage": STORAGES, "tasks": {}, "vms": {}}
    for vmid, config in VMS.items():
        st["vms"][vmid] = {"config": dict(config), "status": "running" if vmid in RUNNING else "stopped",
                           "qmpstatus": "running" if vmid in RUNNING else "stopped",
                           "frozen": False, "started": now, "snapshots": {}}
        for key, value in config.items():
            if DISK_KEY.match(key) and disk_volid(value):
                sid, volname = disk_volid(value)
                size = SIZES[re.search(r"size=(\w+)", value).group(1)]
                fill(volume(st, sid, volname)["file"], size, f"{sid}:{volname}")
    st["vms"]["102"]["snapshots"]["before-upgrade"] = {"snaptime": now - 86400, "description": "before apt upgrade", "vmstate": 0}
    zfs_snapshot(st, "local-zfs", "vm-102-disk-0", "before-upgrade")
    with open(STATE, "w") as f:
        json.dump(st, f, indent=1)

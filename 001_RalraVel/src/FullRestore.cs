/*
 * Restores a virtual machine from a backup folder: it checks that each listed disk file is present
 * locally, creates a new VM from the saved configuration file, then uploads each disk over SSH and
 * attaches it to the new VM. MakeRestore is the only public entry and picks one of three private
 * upload paths per disk by storage type: a directory image, a ZFS stream file, or an LVM import
 * through a temporary directory storage. Every step returns null on success or a prepared error
 * payload, and the first non-null result stops the run and is returned. Each successful upload
 * bumps a persisted upload counter and records the file, its size and the restore name.
 */
using nsoftware.IPWorks;
using System;
using System.Collections.Generic;
using System.IO;
using static RalraVel.PipeManager;
using static System.Net.Mime.MediaTypeNames;

namespace RalraVel
{

    /// <summary>
    /// Holds the connections and inputs for one restore. The disk objects in _Disks are changed in
    /// place (NewDiskName, NewDiskSize) during MakeRestore, so the caller's list sees the new names
    /// afterwards.
    /// </summary>
    public class FullRestore
    {
        /// <summary>
        /// Local backup folder that holds VirtualMachineConfig.ibc and one file per disk, named by
        /// the disk's name.
        /// </summary>
        private readonly string _RestoreRootPath;
        private APIClient _apiClient;
        private ApiTicket? _ticket;
        private SSHClient _sshClient;
        private string _VmRestoreName;
        private string _Node;
        /// <summary>
        /// Empty until MakeRestore points it at the config file inside _RestoreRootPath and passes
        /// it to CreateVirtualMachine.
        /// </summary>
        private string _RestoreVMConfiFilePath;
        private List<VirtualMachieDisk> _Disks;

        /// <summary>
        /// Returns error code 19 at the first disk whose file is missing under _RestoreRootPath, or
        /// null when all are present. An empty list also yields null, but MakeRestore rejects an
        /// empty list before calling this.
        /// </summary>
        private int? CheckDisks()
        {
            int? res = null;
            foreach (VirtualMachieDisk d in _Disks)
            {
                if (!File.Exists(Path.Combine(_RestoreRootPath, d.name)))
                {
                    res = 19;
                    break;
                }
            }
            return res;
        }


        public FullRestore(APIClient ApiClient, ApiTicket Ticket, SSHClient SshClient, string node, string VmRestoreName, List<VirtualMachieDisk> Disks, string RestoreRootPath)
        { 
            _Disks = Disks;
            _apiClient = ApiClient;
            _ticket = Ticket;
            _sshClient = SshClient;
            _Node = node;
            _VmRestoreName = VmRestoreName;
            _RestoreRootPath = RestoreRootPath;
            _RestoreVMConfiFilePath = "";
        }

        /// <summary>
        /// Uploads a disk image into the storage's images/&lt;vmid&gt;/ folder and attaches it.
        /// Example: PathToRestore "/mnt/st", VM 105, NewDiskName "vm-105-disk-0", raw format and
        /// options ",size=32G" give the remote file /mnt/st/images/105/vm-105-disk-0.raw and the
        /// attach value "&lt;storage&gt;:105/vm-105-disk-0.raw,size=32G".
        /// </summary>
        private string UploadDiskDirectory(VirtualMachieDisk disk, int newVMId, string DiskOriginalFilePath, string DiskOptionParameter, ref int TotalFileDownloaded)
        {
          
            string? retVal = null;
            string? retParam = null;
            long fileSize = 0;
            double speed = 0;
            string remoteRestorePath = $"{disk.PathToRestore}/images/{newVMId}/";
            string diskRemotePath = remoteRestorePath + disk.NewDiskName;
            retParam = $"{disk.StorageToRestore}:{newVMId}/{disk.NewDiskName}";
            // Only raw gets its extension here. For qcow2, MakeRestore has already appended
            // .qcow2, and other formats keep the bare name.
            if (disk.format == "raw")
            {
                diskRemotePath += ".raw";
                retParam += ".raw";
            }
            retParam += DiskOptionParameter;
            GlobalFuntions.WriteLog("Starting uploading disk " + disk.info + " to " + diskRemotePath);
            PipeManager.SendOperationStatus(Operation.REVM,_Node,newVMId.ToString(),diskRemotePath,20);
            // On upload failure a user abort takes precedence: its payload is returned instead of
            // error 16.
            if (!_sshClient.UploadFile(_Node, newVMId, DiskOriginalFilePath, diskRemotePath, remoteRestorePath, ref fileSize, ref speed))
            {
                retVal = GlobalFuntions.ControlIfAbortedByUser(Operation.REVM);
                if (retVal == null)
                {
                    retVal = JSONManager.PrepareErrorToSend(Operation.REVM, 16);
                    GlobalFuntions.WriteError(((Int32)16).ToString(), "Error during uploading disk");
                }
            }
            if (retVal == null)
            {
                PipeManager.SendUploadCompleted(DiskOriginalFilePath, disk.path, fileSize);
                // The counter is read back from persisted info rather than taken from the ref
                // argument, so numbering continues across disks. The ref parameter only hands the
                // new total back.
                TotalFileDownloaded = GlobalFuntions.ReadInfo("UploadedFiles", "Total", 0);
                TotalFileDownloaded++;
                GlobalFuntions.WriteInfo("UploadedFiles", "Total", TotalFileDownloaded.ToString());
                GlobalFuntions.WriteInfo("UploadedFiles", "File" + TotalFileDownloaded.ToString(), $"{ DiskOriginalFilePath}|{fileSize}|{ _VmRestoreName}");

                GlobalFuntions.WriteFileDownloadStat(TotalFileDownloaded, speed, fileSize, DiskOriginalFilePath);
                GlobalFuntions.WriteLog($"Adding disk {retParam} to { newVMId.ToString()} VM");
                string RDt = "";
                // Attaching runs after the upload is recorded, so a failed attach still leaves the
                // upload counted.
                if (!VirtualMacineOperations.AddDiskToVM(_Node, newVMId, disk.name, retParam, ref RDt, _apiClient, _ticket))
                {
                    retVal = JSONManager.PrepareErrorToSend(Operation.REVM, 15);
                    GlobalFuntions.WriteError(((Int32)15).ToString(), "Error adding disk to vm: " + RDt);
                }
            }
           return retVal;
        }
        /// <summary>
        /// Uploads a ZFS stream file into &lt;pool&gt;/tmp, then receives it into a new dataset and
        /// attaches that dataset. Example: pool "tank", VM 105 and disk index 1 give dataset
        /// tank/vm-105-disk-1, temporary file /tank/tmp/&lt;NewDiskName&gt;.zfs and attach value
        /// "&lt;storage&gt;:vm-105-disk-1" plus options. The dataset name comes from counterDisk,
        /// not from NewDiskName.
        /// </summary>
        private string UploadDiskZFS(VirtualMachieDisk disk, int newVMId, int counterDisk, string DiskOriginalFilePath, string DiskOptionParameter, ref int TotalFileDownloaded)
        {
            string? retVal = null;
            string? retParam = null;                    
            long fileSize = 0;
            double speed = 0;
            string zfsPool, zfsDataset;
            // When pool and dataset can't be derived, the retVal set by the helper is returned and
            // nothing is uploaded.
            if (GlobalFuntions.TryGetZfsPoolAndDatasetFromDisk(disk, out zfsPool, out zfsDataset, 16, Operation.REVM, out retVal))
            {
                string diskRemotePath = $"{zfsPool}/vm-{newVMId}-disk-{counterDisk}";
                retParam = $"{disk.StorageToRestore}:vm-{newVMId}-disk-{counterDisk}";
                retParam += DiskOptionParameter;
                string remoteRestorePath = "/" + zfsPool + "/tmp";  
                string diskRemoteFilePath = remoteRestorePath + "/" + disk.NewDiskName + ".zfs";
                GlobalFuntions.WriteLog("[ZFS] Starting streamed restore from " + DiskOriginalFilePath + " to " + diskRemotePath);
                PipeManager.SendOperationStatus(Operation.REVM, _Node, newVMId.ToString(), diskRemotePath, 20);
                if (!_sshClient.UploadFile(_Node, newVMId, DiskOriginalFilePath, diskRemoteFilePath, remoteRestorePath, ref fileSize, ref speed))
                {
                    retVal = GlobalFuntions.ControlIfAbortedByUser(Operation.REVM);
                    if (retVal == null)
                    {
                        retVal = JSONManager.PrepareErrorToSend(Operation.REVM, 16);
                        GlobalFuntions.WriteError(((Int32)16).ToString(), "Error during uploading .zfs backup");
                    }
                }
                if (retVal == null)
                {
                    PipeManager.SendUploadCompleted(DiskOriginalFilePath, disk.path, fileSize);
                    TotalFileDownloaded = GlobalFuntions.ReadInfo("UploadedFiles", "Total", 0);
                    TotalFileDownloaded++;
                    GlobalFuntions.WriteInfo("UploadedFiles", "Total", TotalFileDownloaded.ToString());
                    GlobalFuntions.WriteInfo("UploadedFiles", "File" + TotalFileDownloaded.ToString(), $"{DiskOriginalFilePath}|{fileSize}|{_VmRestoreName}");

                    GlobalFuntions.WriteFileDownloadStat(TotalFileDownloaded, speed, fileSize, DiskOriginalFilePath);
                    GlobalFuntions.WriteLog("[ZFS] Starting zfs receive from " + diskRemoteFilePath + " to " + diskRemotePath);
                    PipeManager.SendOperationStatus(Operation.REVM, _Node, newVMId.ToString(), diskRemotePath, 26);
                    // The size reported by the upload is handed to the receive. A receive failure
                    // returns error 16 and skips attaching.
                    if (!_sshClient.ZfsReceiveFromFile(_Node, newVMId, diskRemoteFilePath, diskRemotePath, fileSize))
                    {
                        retVal = JSONManager.PrepareErrorToSend(Operation.REVM, 16);
                        GlobalFuntions.WriteError(((Int32)16).ToString(), "Error during zfs receive from file");
                    }
                    else
                    {
                        string RDt = "";
                        GlobalFuntions.WriteLog($"Adding disk {retParam} to { newVMId.ToString()} VM");
                        if (!VirtualMacineOperations.AddDiskToVM(_Node, newVMId, disk.name, retParam, ref RDt, _apiClient, _ticket))
                        {
                            retVal = JSONManager.PrepareErrorToSend(Operation.REVM, 15);
                            GlobalFuntions.WriteError(((Int32)15).ToString(), "Error adding disk to vm:" + RDt);
                        }
                    }
                }
            }
            return retVal;           
        }
        /// <summary>
        /// Places a raw image on LVM storage in three steps: upload to a temporary directory
        /// storage, import with progress and abort checks, then attach the volume the import
        /// created. Unlike the other two paths, the upload is recorded only after the attach
        /// succeeds.
        /// </summary>
        private string UploadDiskToLVM(VirtualMachieDisk disk, int newVMId, string DiskOriginalFilePath, string DiskOptionParameter, ref int TotalFileDownloaded)
        {
            string? retVal = null;
            string? retParam = null;
            long fileSize = 0;
            double speed = 0;
            // Keeps this value unless a storage entry matching StorageToRestore reports a
            // non-empty vgname.
            string vgName = "pve"; //Default for proxmox
            string storageLsjson = _apiClient.GetNodeStorage(_ticket!, _Node);
            Storage? tempDirStorage = null;
            bool selectedVgName = false;
            if (storageLsjson != null)
            {
                nsoftware.IPWorks.JSON js = JSONManager.ParseJSONFromString(storageLsjson, false);
                if (js != null && js.TryXPath("$.data") && js.XElementType == nsoftware.IPWorks.JSONXElementTypes.etArray)
                { 
                    // Scans the node's storage list once for two things. The first is the first
                    // entry matching the target storage that has a vgname. The second is the first
                    // directory storage not named "local", which will hold the temporary file. The
                    // scan stops as soon as both are found.
                    int a = js.XChildren.Count;
                    for (int i = 0; i < a; i++)
                    {
                        Storage s = new Storage();
                        s.FromJSON(js, i);

                        if (!selectedVgName && s.storage == disk.StorageToRestore && !string.IsNullOrEmpty(s.vgname))
                        {
                            vgName = s.vgname; selectedVgName = true;// Temp Var that contains vgname of the destination storage to use after
                        }
                        if (tempDirStorage == null && s.type == "dir" && s.storage != "local")
                        {
                            tempDirStorage = s; // Tmp DIR extoage
                        }
                        if (selectedVgName && tempDirStorage != null)
                        { break; }
                    }
                }
            }
            // Also reached when the storage list is missing or its data is not an array, since the
            // temporary storage then stays unset.
            if (tempDirStorage == null)
            {
                retVal = JSONManager.PrepareErrorToSend(Operation.REVM, 15);
                GlobalFuntions.WriteError(((Int32)15).ToString(), "No DIR storage available to upload temp RAW");
                return retVal;
            }
            string tempStorageName = tempDirStorage.storage;           
            // Example: a directory storage with path /mnt/tmp and VM 105 give the temporary file
            // /mnt/tmp/105/vm-105-disk-0.raw.
            string tempRemoteDir = $"{tempDirStorage.path}/{newVMId}/";            
            string tempRemoteFile = disk.NewDiskName + ".raw";
            string tempRemotePath = tempRemoteDir + tempRemoteFile;
            GlobalFuntions.WriteLog($"Upload RAW disk [LVM] {disk.NewDiskName} to temp path {tempRemotePath} on storage {tempStorageName}");
            // On upload failure the partial temporary file is removed before returning.
            if (!_sshClient.UploadFile(_Node, newVMId, DiskOriginalFilePath, tempRemotePath, tempRemoteDir, ref fileSize, ref speed))
            {
                retVal = GlobalFuntions.ControlIfAbortedByUser(Operation.REVM);
                if (retVal == null)
                {
                    retVal = JSONManager.PrepareErrorToSend(Operation.REVM, 16);
                    GlobalFuntions.WriteError(((Int32)16).ToString(), "Error during uploading RAW disk to temp DIR storage");
                }
                _sshClient.TryDeleteRemoteFile(_Node, tempRemotePath);
                return retVal;
            }
            long importFileSize = fileSize;
            // If the upload reported no size, the local file's length is passed to the import
            // instead.
            if (importFileSize <= 0 && File.Exists(DiskOriginalFilePath))
            {
                importFileSize = new FileInfo(DiskOriginalFilePath).Length;
            }
            string finalLvmVolumeId = disk.StorageToRestore + ":" + disk.NewDiskName;
            GlobalFuntions.WriteLog($"Import LVM volume on storage {disk.StorageToRestore} for VM {newVMId}, disk {disk.NewDiskName}");
            // The callback lets the import stop once a user abort is detected. Any status other
            // than 0, null included, counts as failure.
            int? importStatus = _sshClient.ImportDiskWithProgress(newVMId, tempRemotePath, disk.StorageToRestore, _Node, importFileSize, vgName, disk.NewDiskName, () => GlobalFuntions.ControlIfAbortedByUser(Operation.REVM) != null);
            if (importStatus != 0)
            {
                // Failure cleanup removes both the LVM volume and the temporary file, then returns
                // error 5.
                _sshClient.DeleteLvmThinVolume(disk.StorageToRestore, disk.NewDiskName);
                GlobalFuntions.WriteError(((Int32)15).ToString(), $"Error importing disk to vm:{importStatus}");
                _sshClient.TryDeleteRemoteFile(_Node, tempRemotePath);
                retVal = JSONManager.PrepareErrorToSend(Operation.REVM, 5);
                return retVal;
            }
            // The temporary file is removed before attaching, whatever the attach outcome.
            _sshClient.TryDeleteRemoteFile(_Node, tempRemotePath);                 
            // qm importdisk names the volume itself (the first free vm-<id>-disk-<n> of the
            // storage) and adds it to the VM as unused<k>: that entry gives the volume to attach.
            var importedConfig = JSONManager.ParseJSONFromString(VirtualMacineOperations.GetVirtualMachineConfig(_Node, newVMId.ToString(), _apiClient, _ticket));
            if (importedConfig != null && importedConfig.TryXPath("$.data"))
            {
                // Every matching unusedN entry overwrites the id, so the last match in config
                // order wins. With no match, the default storage:NewDiskName is kept.
                for (int i = 0; i < importedConfig.XChildren.Count; i++)
                {
                    if (importedConfig.XChildren[i].Name.StartsWith("unused") && importedConfig.XChildren[i].XText.StartsWith(disk.StorageToRestore + ":"))
                    {
                        finalLvmVolumeId = importedConfig.XChildren[i].XText;
                    }
                }
            }
            GlobalFuntions.WriteLog($"Attach imported LVM volume [{finalLvmVolumeId}] to VM {newVMId} on slot {disk.name}");
            retParam = finalLvmVolumeId + DiskOptionParameter;
            string RDt = "";
            if (!VirtualMacineOperations.AddDiskToVM(_Node, newVMId, disk.name, retParam, ref RDt, _apiClient, _ticket))
            {
                retVal = JSONManager.PrepareErrorToSend(Operation.REVM, 15);
                GlobalFuntions.WriteError(((Int32)15).ToString(), "Error adding disk to vm:" + RDt);
                return retVal;
            }
            PipeManager.SendUploadCompleted(DiskOriginalFilePath, disk.path, fileSize);
            TotalFileDownloaded = GlobalFuntions.ReadInfo("UploadedFiles", "Total", 0);
            TotalFileDownloaded++;
            GlobalFuntions.WriteInfo("UploadedFiles", "Total", TotalFileDownloaded.ToString());
            GlobalFuntions.WriteInfo("UploadedFiles", "File" + TotalFileDownloaded.ToString(), $"{DiskOriginalFilePath}|{fileSize}|{_VmRestoreName}");

            GlobalFuntions.WriteFileDownloadStat(TotalFileDownloaded, speed, fileSize, DiskOriginalFilePath);
            return retVal;
        }
        /// <summary>
        /// Runs the restore in order: disk count check, file presence check, abort check, VM
        /// creation, then one upload per disk. Returns the payload of the first failing step, or a
        /// success payload carrying the new VM id.
        /// </summary>
        public string MakeRestore()
        {          
           
           
            string? retVal = null;
            if (_Disks.Count <=0)
            {
                retVal = JSONManager.PrepareErrorToSend(Operation.REVM, 18);
                GlobalFuntions.WriteError(((Int32)18).ToString(), "Virtual Machine not have disk to restore");
                return retVal;
            }
            GlobalFuntions.WriteLog("Checking virtual machine files");
            _RestoreVMConfiFilePath = Path.Combine(_RestoreRootPath, "VirtualMachineConfig.ibc");
            PipeManager.SendOperationStatus(Operation.REVM, _Node, null, null, 18);

            int? errorCode = CheckDisks();
            if (errorCode != null)
            { 
                GlobalFuntions.WriteError(((Int32)errorCode).ToString(), "");
                return JSONManager.PrepareErrorToSend(Operation.REVM, (int)errorCode);
            }

            PipeManager.SendOperationStatus(Operation.REVM, _Node, null, null, 19);
            retVal = GlobalFuntions.ControlIfAbortedByUser(Operation.BKVM);
            if (retVal != null)
            { return retVal; }

            string errortype = "";
            // A non-positive id means creation failed, and error 17 is returned before any disk is
            // touched.
            int newVMId = VirtualMacineOperations.CreateVirtualMachine(_Node, _VmRestoreName, _Disks, _RestoreVMConfiFilePath, ref errortype, _apiClient, _ticket);
            if (newVMId <= 0)
            {
                retVal = JSONManager.PrepareErrorToSend(Operation.REVM, 17);
                GlobalFuntions.WriteError(((Int32)17).ToString(), "Error during creation of virtual machine");
                return retVal;
            }
            // counterDisk advances only after a disk succeeds. Because any failure breaks the
            // loop, it always equals the disk's index in _Disks.
            int counterDisk = 0;
            foreach (VirtualMachieDisk disk in _Disks){                    
                    // An abort is checked before each disk, so a stop takes effect between
                    // uploads.
                    retVal = GlobalFuntions.ControlIfAbortedByUser(Operation.REVM);
                    if (retVal != null){ break; }
                    string diskOriginalFilePath = Path.Combine(_RestoreRootPath, disk.name);
                    // Example: VM 105, third disk, qcow2 format gives vm-105-disk-2.qcow2.
                    disk.NewDiskName = $"vm-{newVMId}-disk-{counterDisk}";                 
                    if (disk.format == "qcow2"){  disk.NewDiskName += ".qcow2";}
                    string DiskOptionsParameter = "";
                    // The first comma field of info is skipped, and every later field containing
                    // '=' is copied into the options. Example: "st:105/a.raw,size=32G,cache=none"
                    // gives ",size=32G,cache=none" and NewDiskSize "32G". Fields without '=' are
                    // dropped.
                    string[] DiskP = disk.info.Split(',');
                    for (int d = 1; d < DiskP.Length; d++){
                        string[] kv = DiskP[d].Split('=');
                        if (kv.Length > 1){
                            if (kv[0] == "size"){ disk.NewDiskSize = kv[1]; }
                            DiskOptionsParameter = DiskOptionsParameter + "," + DiskP[d];
                            
                        }
                    }
                    // Reset for each disk; the running total lives in persisted info, not in this
                    // variable.
                    int TotalFileDownloaded = 0;
                    // lvm and lvmthin share the import path and zfspool uses the stream path.
                    // Every other storage type uses the directory upload.
                    switch (disk.StorageType){
                        case "lvm":
                        case "lvmthin":
                            retVal = UploadDiskToLVM(disk, newVMId, diskOriginalFilePath, DiskOptionsParameter, ref TotalFileDownloaded);
                            break;
                        case "zfspool":
                            retVal = UploadDiskZFS(disk, newVMId, counterDisk, diskOriginalFilePath, DiskOptionsParameter, ref TotalFileDownloaded);
                            break;
                        default:
                            retVal = UploadDiskDirectory(disk, newVMId, diskOriginalFilePath, DiskOptionsParameter, ref TotalFileDownloaded);
                            break;
                    }
                    if (retVal!=null)
                    { break;}
                    counterDisk++;
            }
            if (retVal == null)
            {
                retVal = JSONManager.PrepareDataToSend(Operation.REVM, _Node, newVMId.ToString(), null, null, null);
                GlobalFuntions.WriteLog("Restore vm " + newVMId.ToString() + " completed successfully");
            }
            
            return retVal;
         }
    }
}

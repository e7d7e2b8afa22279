/*
 * Backs up one virtual machine into a destination folder. It loads the VM config and status, saves
 * the config file, optionally takes a snapshot, downloads the selected disks over SSH and writes
 * the disk list to VirtualMachineDisks.ibc. MakeBackup is the only public entry; each step gives
 * null on success or a prepared error payload, and later steps run only while that stays null. On
 * success it records the run's counters in the backup ini file under the zero-padded backup number
 * and deletes the disaster copy folder. Non-fatal problems, such as a snapshot timeout code or a
 * failed snapshot removal, are collected as warnings and sent with the success payload.
 */
using nsoftware.IPWorks;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Metrics;
using System.IO;
using System.Linq;
using static RalraVel.PipeManager;
using static System.Net.Mime.MediaTypeNames;

namespace RalraVel
{
    /// <summary>
    /// One instance per backup run: the constructor stores the inputs and MakeBackup does the work.
    /// </summary>
    public class IncremetalBackup 
    {      
        private string _DestinationRootPath;
        /// <summary>
        /// Number of this backup. Formatted as three digits it names the ini section, e.g. 7
        /// becomes "007".
        /// </summary>
        private int _backupCount;
        /// <summary>
        /// Folder deleted recursively after a successful backup and left in place on failure.
        /// </summary>
        private string _disasterCopyPath;
        private APIClient _apiClient;
        private ApiTicket? _ticket;
        private SSHClient _sshClient;
        private string _Vmid;
        private string _Node;
        private string _BackupConfigFile;
        private Stopwatch _stopwatch;
        /// <summary>
        /// When false, no snapshot is taken and the downloads receive a null snapshot name.
        /// </summary>
        private bool _makesnapshot;     
        /// <summary>
        /// Config keys of the disks to copy. Null selects every disk and an empty array selects
        /// none.
        /// </summary>
        private string[]? _lsdisk;
        /// <summary>
        /// Warning codes gathered during the run and sent with the success payload.
        /// </summary>
        private List<int> _warnings;
        private void AddWarning(int code)
        {
            _warnings.Add(code);
        }
        public IncremetalBackup(int BackupCount, APIClient ApiClient, ApiTicket Ticket, SSHClient SshClient, String nodeId, string VmID, string[]? lsdisk, string BackupConfigFile, string DestinationPath, string DisasterCopyPath , bool  makesnapshot)
        { 
            _DestinationRootPath = DestinationPath;
           
            _apiClient = ApiClient;
            _ticket = Ticket;
            _sshClient = SshClient;
            _ticket = Ticket;
            _Vmid = VmID;
            _Node = nodeId;
            _backupCount = BackupCount;
            _disasterCopyPath = "";
            _BackupConfigFile = BackupConfigFile;
            _stopwatch = new Stopwatch();
            _disasterCopyPath = DisasterCopyPath;
            _makesnapshot = makesnapshot;
            _lsdisk = lsdisk;
            _warnings = new List<int>();
        }

        public string MakeBackup(String destinationPath)
        {
            // The stopwatch runs from here, and its elapsed time at the success point is written
            // to the ini as Milliseconds.
            this._stopwatch.Start();
        
            string? retVal=null;
            string vmname = _Vmid.ToString();           
            PipeManager.SendOperationStatus(Operation.BKVM, _Node, _Vmid, null, 10);
            GlobalFuntions.WriteLog("Loading virtual machine configuration ");

            string config = VirtualMacineOperations.GetVirtualMachineConfig(_Node, _Vmid, _apiClient, _ticket);
            string status = VirtualMacineOperations.GetVirtualMachineStatus(_Node, _Vmid, _apiClient, _ticket);
            
            if (config != null)
            {
                PipeManager.SendOperationStatus(Operation.BKVM, _Node, _Vmid, null, 11);
                GlobalFuntions.WriteLog("Checking virtual machine disks ");
               
                // A null disk list ends the run with error 14; an empty list is not treated as an
                // error.
                List<VirtualMachieDisk> disks = OperationManager.GetVMDisks(_Node, _Vmid, _apiClient, _ticket);
                if (disks != null)
                    {
                    bool NoAgent = false;

                    // Also fills vmname and NoAgent, which feed the status info and the snapshot
                    // call.
                    string ostype = VirtualMacineOperations.GetVirtualMachineTypeOS(config, ref vmname, ref NoAgent); 
                    bool isStarted = VirtualMacineOperations.IsStarted(status);

                    GlobalFuntions.WriteStatusInfo("BackupType", "I");
                    GlobalFuntions.WriteStatusInfo("VMName", vmname);
                    GlobalFuntions.WriteStatusInfo("VMID", _Vmid.ToString());

                    long totalByteDownloaded = 0;
                    int totalDiskDownloaded = 0;
                    string? snapshotName =null;
                    GlobalFuntions.WriteLog("Downloading virtual machine configuration file ");                   
                    PipeManager.SendOperationStatus(Operation.BKVM, _Node, _Vmid, null, 12);
                    bool esit = true;

                    // The abort check runs once before the config file is saved and again after
                    // each disk download.
                    retVal = GlobalFuntions.ControlIfAbortedByUser(Operation.BKVM);
                    if (retVal == null)
                    {
                        if (VirtualMacineOperations.SaveVirtualMachineConfig(_Node, _Vmid, _apiClient, _ticket, destinationPath) == null)
                        {
                            retVal = JSONManager.PrepareErrorToSend(Operation.BKVM, 10);
                            GlobalFuntions.WriteError(((Int32)10).ToString(), "Error during the download virtual machine configuration file");
                        }
                        else
                        {
                            if (_makesnapshot)
                            {
                                GlobalFuntions.WriteLog("Creating virtual machine snapshot ");
                                PipeManager.SendOperationStatus(Operation.BKVM, _Node, _Vmid, null, 13);
                                int tmoutcode = -1;
                                // tmoutcode stays -1 unless the snapshot call sets it; any
                                // non-negative value is kept as a warning.
                                snapshotName = VirtualMacineOperations.MakeSnapShot(_Node, _Vmid, ostype, NoAgent, isStarted, _apiClient, _sshClient, _ticket, ref tmoutcode);
                                if (tmoutcode > -1 ) {
                                    AddWarning(tmoutcode); }

                            }
                            // Only a requested snapshot that came back null is fatal.
                            if (snapshotName == null && _makesnapshot )
                            {
                                retVal = JSONManager.PrepareErrorToSend(Operation.BKVM, 11);
                                GlobalFuntions.WriteError(((Int32)11).ToString(), "Error during the creation of snapshot");
                            }
                            else
                            {
                                foreach (VirtualMachieDisk d in disks)
                                {
                                    // A disk is copied when no filter is given or when its config
                                    // key is in _lsdisk.
                                    if (_lsdisk == null || _lsdisk.AsQueryable().Contains(d.config))
                                    {
                                        long bytedownloaded = 0;
                                        double speed = 0;
                                        GlobalFuntions.WriteLog("Starting downloading disk");
                                        PipeManager.SendOperationStatus(Operation.BKVM, _Node, _Vmid, d.path, 14);
                                        DateTime sTime = DateTime.Now;
                                        // Each disk is written as <destination>/<disk name>, and
                                        // snapshotName is passed along (null when none was taken).
                                        esit = _sshClient.DownloadFile(_Node, _Vmid, d, Path.Combine(destinationPath, d.name), ref bytedownloaded, ref speed, snapshotName);
                                        TimeSpan elapsed = DateTime.Now - sTime;
                                        // An abort detected after a download turns into failure
                                        // even if the download succeeded, so that disk's bytes are
                                        // not counted.
                                        retVal = GlobalFuntions.ControlIfAbortedByUser(Operation.BKVM);
                                        if (retVal != null) { esit = false; }
                                        if (!esit)
                                        { break; }
                                        totalByteDownloaded = totalByteDownloaded + bytedownloaded;
                                        totalDiskDownloaded++;
                                    }
                                }
                                // With no disk selected esit stays true: the run saves the
                                // disk configuration and succeeds.
                                if (esit && retVal == null)
                                {
                                    // The disk list is saved only when every selected disk
                                    // downloaded without error or abort.
                                    if (!JSONManager.SaveDiskConfiguration(Path.Combine(destinationPath, "VirtualMachineDisks.ibc"), disks))
                                    {
                                        retVal = JSONManager.PrepareErrorToSend(Operation.BKVM, 12);
                                        GlobalFuntions.WriteError(((Int32)12).ToString(), "Error during save disk configuration file");
                                        esit = false;
                                    }
                                }
                                // The snapshot is removed whether or not the downloads succeeded;
                                // a failed removal only adds warning 1.
                                if (snapshotName != null)
                                {
                                    GlobalFuntions.WriteLog("Removing snapshot");
                                    PipeManager.SendOperationStatus(Operation.BKVM, _Node, _Vmid, null, 16);
                                    if (!VirtualMacineOperations.RemoveSnapShot(_Node, _Vmid, snapshotName, _apiClient, _ticket))
                                    {
                                        AddWarning(1);
                                        GlobalFuntions.WriteWarning("Error during the removal of the snapshot. Backup not compromised");
                                    }
                                }
                                if (esit)
                                {
                                    GlobalFuntions.WriteLog("Backup completed successfully");
                                    IniFile i = new IniFile(_BackupConfigFile, true);
                                    // Example: count 7 writes CONFIG/Last=007 and a section 007
                                    // holding Date in yyyyMMddHHmm form, the disk count, the byte
                                    // total and the elapsed milliseconds.
                                    i.IniWriteValue("CONFIG", "Last", _backupCount.ToString("000"));
                                    i.IniWriteValue(_backupCount.ToString("000"), "Date", DateTime.Now.ToString("yyyyMMddHHmm"));
                                    i.IniWriteValue(_backupCount.ToString("000"), "DiscCopied", totalDiskDownloaded.ToString());
                                    i.IniWriteValue(_backupCount.ToString("000"), "TotalByteSaved", totalByteDownloaded.ToString());
                                    i.IniWriteValue(_backupCount.ToString("000"), "Milliseconds", _stopwatch.ElapsedMilliseconds.ToString());
                                    retVal = JSONManager.PrepareDataToSend(Operation.BKVM, _Node, _Vmid, null, null, null, _warnings.ToArray());
                                    // The disaster copy is dropped only here, after the ini is
                                    // updated and the success payload is prepared.
                                    if (_disasterCopyPath != null)
                                    {
                                        DirectoryInfo d = new DirectoryInfo(_disasterCopyPath);
                                        if (d.Exists)
                                        {
                                            d.Delete(recursive: true);
                                        }
                                    }
                                }
                                else
                                {
                                    // A payload already set by an abort or by the disk
                                    // configuration save is kept; otherwise the generic download
                                    // error 13 is reported.
                                    if (retVal == null)
                                    {
                                        retVal = JSONManager.PrepareErrorToSend(Operation.BKVM, 13);
                                        GlobalFuntions.WriteError(((Int32)13).ToString(), "Error during the download of the disk");
                                    }
                                    // The partial folder and the disaster copy are left to
                                    // BackupManager, which puts the copy back on an error.
                                }
                            }
                        }
                    }
                }
                else
                {
                    retVal = JSONManager.PrepareErrorToSend(Operation.BKVM, 14);
                    GlobalFuntions.WriteError(((Int32)14).ToString(), "No disk to download");
                }
                this._stopwatch.Stop();
            }
            return retVal;
           
        }        
    }
}

/*
 * Copies the selected disks of one virtual machine into a given folder, optionally from a
 * snapshot, and records the run in the backup info file. MakeBackup loads the VM configuration,
 * status and disk list through the API, and saves the configuration into the folder. It then
 * creates the snapshot, downloads each chosen disk over SSH, writes the disk list file and removes
 * the snapshot. Download statistics go to the status info store; on success, the Last key and a
 * section for this run are written to backupinfo.ibi. Warnings from the snapshot steps are
 * collected and returned with the success result, and EnsureValidTicket uses the optional callback
 * to renew the ticket before the snapshot is deleted.
 */
using nsoftware.IPWorks;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace RalraVel {
    /// <summary>
    /// The stopwatch and the warning list start empty in the constructor, and MakeBackup reads them
    /// at its end.
    /// </summary>
    internal class FullBackup {
        private string _DestinationRootPath;
        /// <summary>
        /// Folder number. Its three-digit form names the section written to backupinfo.ibi, for
        /// example 2 gives [002].
        /// </summary>
        private int _backupCount;

        private string _disasterCopyPath;

        private APIClient _apiClient;
        private ApiTicket _ticket;
        private SSHClient _sshClient;
        private string _Vmid;
        private string _Node;
        /// <summary>
        /// Started at the top of MakeBackup; its elapsed time at success is stored as Milliseconds.
        /// </summary>
        private Stopwatch _stopwatch;
        private bool _makesnapshot;
        private string _BackupConfigFile;
        /// <summary>
        /// Disk config names to copy; null copies every disk.
        /// </summary>
        string[] _lsdisk;
        /// <summary>
        /// Codes returned as warnings in the success result; they never make the run fail.
        /// </summary>
        private List<int> _warnings;
        /// <summary>
        /// Optional. When it is null, an expired ticket cannot be renewed.
        /// </summary>
        private TokenRefreshDelegate _tokenRefreshCallback;

        private void AddWarning(int code) {
            _warnings.Add(code);
        }

        /// <summary>
        /// Checks if the current token is valid and attempts refresh if needed.
        /// Returns true if token is valid or was successfully refreshed.
        /// </summary>
        private bool EnsureValidTicket() {
            GlobalFuntions.WriteLog("Verifing token validity...");
            // A ticket that is still valid returns true without calling the callback.
            if (_ticket.IsExpiredOrExpiringSoon()) {
                GlobalFuntions.WriteLog("Token expired or expiring soon, attempting refresh...");

                if (_tokenRefreshCallback != null) {
                    // When BackupManager builds this object, the callback is its RefreshToken.
                    // That method returns null on failure, so the old ticket stays and false is
                    // returned.
                    ApiTicket newTicket = _tokenRefreshCallback();
                    if (newTicket != null) {
                        _ticket = newTicket;
                        GlobalFuntions.WriteLog("Token refreshed successfully");
                        return true;
                    } else {
                        GlobalFuntions.WriteError(((int)ErrorCodes.TokenRefreshFailed).ToString(),
                            "Token refresh failed - operations may fail");
                        return false;
                    }
                } else {
                    GlobalFuntions.WriteWarning("Token expired but no refresh callback available");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only stores its arguments. DestinationPath is the numbered folder that receives the disk
        /// files and the configuration files.
        /// </summary>
        public FullBackup(int BackupCount, APIClient ApiClient, ApiTicket Ticket, SSHClient SshClient, string nodeId, string VmID, string[] lsdisk, string BackupConfigFile, string DestinationPath, string DisasterCopyPath, bool makesnapshot,
                          TokenRefreshDelegate tokenRefreshCallback = null) {
            _DestinationRootPath = DestinationPath;

            _apiClient = ApiClient;
            _ticket = Ticket;
            _sshClient = SshClient;

            _ticket = Ticket;
            _Vmid = VmID;
            _Node = nodeId;
            _backupCount = BackupCount;

            _disasterCopyPath = DisasterCopyPath;
            _stopwatch = new Stopwatch();
            _makesnapshot = makesnapshot;
            _BackupConfigFile = BackupConfigFile;
            _lsdisk = lsdisk;
            _warnings = new List<int>();

            _tokenRefreshCallback = tokenRefreshCallback;

        }
        /// <summary>
        /// Returns a JSON result: PrepareDataToSend with the warnings on success, otherwise an
        /// error from JSONManager or the abort result. When the VM configuration cannot be read,
        /// nothing else runs and null is returned.
        /// </summary>
        public string MakeBackup() {
            _stopwatch.Start();
            string result = null;
            string VMName = _Vmid.ToString();

            PipeManager.SendOperationStatus(Operation.BKVM, _Node, _Vmid, null, ProgressCodes.ActiveBackupVMConfiguration);

            GlobalFuntions.WriteLog("Loading virtual machine configuration ");
            string vmConfig = VirtualMacineOperations.GetVirtualMachineConfig(_Node, _Vmid, _apiClient, _ticket);
            string vmStatus = VirtualMacineOperations.GetVirtualMachineStatus(_Node, _Vmid, _apiClient, _ticket);

            if (vmConfig != null) {
                PipeManager.SendOperationStatus(Operation.BKVM, _Node, _Vmid, null, ProgressCodes.ActiveBackupBackupDisk);

                GlobalFuntions.WriteLog("Checking virtual machine disks ");
                // A null disk list fails the run with BackupErrorNoDiskFound. An empty list runs
                // the loop zero times and still reaches success, with DiscCopied 0.
                List<VirtualMachieDisk> disks = OperationManager.GetVMDisks(_Node, _Vmid, _apiClient, _ticket);

                if (disks != null) {
                    bool bIsQemu = false;
                    string sOs = VirtualMacineOperations.GetVirtualMachineTypeOS(vmConfig, ref VMName, ref bIsQemu);
                    // GetVirtualMachineTypeOS may write a name into VMName, but this line resets
                    // it, so the status entries are labelled with the VM id.
                    VMName = _Vmid.ToString();
                    GlobalFuntions.WriteStatusInfo("BackupType", "FULL");
                    GlobalFuntions.WriteStatusInfo("VMName", VMName);
                    GlobalFuntions.WriteStatusInfo("VMID", _Vmid.ToString());

                    GlobalFuntions.WriteLog("Virtual Machine has " + sOs);
                    long totalSize = 0, discCopied = 0;
                    string sSnapName = null;
                    GlobalFuntions.WriteLog("Downloading virtual machine configuration file ");
                    PipeManager.SendOperationStatus(Operation.BKVM, _Node, _Vmid, null, ProgressCodes.ActiveBackupDownloadVMConfigurationFile);
                    Boolean bResult = true;

                    result = GlobalFuntions.ControlIfAbortedByUser(Operation.BKVM);
                    if (result == null) {
                        if (VirtualMacineOperations.SaveVirtualMachineConfig(_Node, _Vmid, _apiClient, _ticket, _DestinationRootPath) == null) { // if we can't write the config of the backup, we don't want to continue with the backup since we won't be able to recreate an vm from the backup!
                            result = JSONManager.PrepareErrorToSend(Operation.BKVM, ErrorCodes.BackupErrorVMConfiguration);
                            GlobalFuntions.WriteError(((int)ErrorCodes.BackupErrorVMConfiguration).ToString(), "Error during the download virtual machine configuration file");
                        } else {
                            bool isVMRunning = VirtualMacineOperations.IsStarted(vmStatus);
                            if (_makesnapshot) {
                                GlobalFuntions.WriteLog("Creating virtual machine snapshot ");
                                PipeManager.SendOperationStatus(Operation.BKVM, _Node, _Vmid, null, ProgressCodes.ActiveBackupSnapshot);
                                // -1 means no warning. Any other value that MakeSnapShot writes
                                // here is kept as a warning and does not stop the backup.
                                int snapShotError = -1;
                                sSnapName = VirtualMacineOperations.MakeSnapShot(_Node, _Vmid, sOs, bIsQemu, isVMRunning, _apiClient, _sshClient, _ticket, ref snapShotError);
                                if (snapShotError > -1) {
                                    AddWarning(snapShotError);
                                }
                            }
                            // A requested snapshot that came back without a name is fatal. When no
                            // snapshot was requested, sSnapName stays null and the disks are read
                            // without one.
                            if (sSnapName == null && _makesnapshot) {
                                result = JSONManager.PrepareErrorToSend(Operation.BKVM, ErrorCodes.BackupErrorSnapShot);
                                GlobalFuntions.WriteError(((int)ErrorCodes.BackupErrorSnapShot).ToString(), "Error during the creation of snapshot");
                            } else {
                                foreach (VirtualMachieDisk disk in disks) {
                                    // A null list selects every disk; otherwise only disks whose
                                    // config appears in the list are copied.
                                    if (_lsdisk == null || _lsdisk.AsQueryable<string>().Contains(disk.config)) {
                                        long byteCopied = 0;
                                        double downloadTimeMs = 0;

                                        GlobalFuntions.WriteLog("Starting downloading disk");
                                        PipeManager.SendOperationStatus(Operation.BKVM, _Node, _Vmid, disk.path, ProgressCodes.ActiveBackupDownloadingDiskConfiguration);
                                        string sDiskName = Path.Combine(_DestinationRootPath, disk.name);

                                        // Downloads into the folder under disk.name, reading from
                                        // the snapshot when sSnapName is set. The byte count and
                                        // the time come back by ref.
                                        bResult = _sshClient.DownloadFile(_Node, _Vmid, disk, sDiskName, ref byteCopied, ref downloadTimeMs, sSnapName);

                                        // An abort after a disk marks the run as failed and keeps
                                        // the abort result as the result.
                                        result = GlobalFuntions.ControlIfAbortedByUser(Operation.BKVM);
                                        if (result != null) {
                                            bResult = false;
                                        }

                                        if (!bResult) {
                                            break;
                                        }

                                        string diskConfigString = Path.Combine(_DestinationRootPath, "VirtualMachineDisks.ibc");
                                        // The disk list file is written after each copied disk and
                                        // again after the loop. It always holds the full list from
                                        // GetVMDisks, not only the disks that were copied.
                                        if (!JSONManager.SaveDiskConfiguration(diskConfigString, disks)) {
                                            result = JSONManager.PrepareErrorToSend(Operation.BKVM, ErrorCodes.BackupErrorVMDisk);
                                            GlobalFuntions.WriteError(((int)ErrorCodes.BackupErrorVMDisk).ToString(), "Error during save disk configuration file");
                                            bResult = false;
                                        }

                                        PipeManager.SendDonwloadCompleted(sDiskName, disk.path, byteCopied);
                                        totalSize += byteCopied;
                                        discCopied++;

                                        // Running counter of downloaded files. With Total at 2,
                                        // this disk is stored as File3 with the value
                                        // path|bytes|VMName, and Total becomes 3.
                                        int lsfile = GlobalFuntions.ReadInfo("DownloadedFiles", "Total", 0);
                                        lsfile++;
                                        GlobalFuntions.WriteInfo("DownloadedFiles", "Total", lsfile.ToString());
                                        GlobalFuntions.WriteInfo("DownloadedFiles", "File" + lsfile.ToString(), sDiskName + "|" + byteCopied.ToString() + "|" + VMName);
                                        GlobalFuntions.WriteFileDownloadStat(lsfile, downloadTimeMs, byteCopied, sDiskName);
                                    }
                                }

                                // Writes the disk list once more after all disks, which also
                                // covers the case where no disk was selected.
                                if (bResult && !JSONManager.SaveDiskConfiguration(Path.Combine(_DestinationRootPath, "VirtualMachineDisks.ibc"), disks)) {
                                    result = JSONManager.PrepareErrorToSend(Operation.BKVM, ErrorCodes.BackupErrorVMDisk);
                                    GlobalFuntions.WriteError(((int)ErrorCodes.BackupErrorVMDisk).ToString(), "Error during save disk configuration file");
                                    bResult = false;
                                }
                                if (sSnapName != null) {
                                    GlobalFuntions.WriteLog("Removing snapshot");

                                    // Refresh token beforeDELETE snapshot operation
                                    EnsureValidTicket();

                                    // Snapshot removal runs whether or not the copies succeeded,
                                    // and a failure here is only a warning.
                                    if (!VirtualMacineOperations.RemoveSnapShot(_Node, _Vmid, sSnapName, _apiClient, _ticket)) {
                                        AddWarning((int)ErrorCodes.BackupWarningSnapShotNotRemoved);
                                        GlobalFuntions.WriteWarning("Error during the removal of the snapshot. Backup not compromised");
                                    }
                                }

                                // Only a fully successful run updates backupinfo.ibi. Last is
                                // written as three digits, for example "002", which BackupManager
                                // parses back to 2 to choose the next folder.
                                if (bResult) {
                                    GlobalFuntions.WriteLog("Backup completed successfully");
                                    GlobalFuntions.WriteInfo("VM", VMName, "OK");
                                    IniFile ini = new IniFile(_BackupConfigFile, true);
                                    ini.IniWriteValue("CONFIG", "Last", _backupCount.ToString("000"));                             // Last backup done
                                    ini.IniWriteValue(_backupCount.ToString("000"), "Date", DateTime.Now.ToString("yyyyMMddHHmm"));// Date of the last backup done
                                    ini.IniWriteValue(_backupCount.ToString("000"), "DiscCopied", discCopied.ToString());          // N disk copied
                                    ini.IniWriteValue(_backupCount.ToString("000"), "TotalByteSaved", totalSize.ToString());         // Bytes saved
                                    ini.IniWriteValue(_backupCount.ToString("000"), "Milliseconds", _stopwatch.ElapsedMilliseconds.ToString());      // Time used to do the job

                                    result = JSONManager.PrepareDataToSend(Operation.BKVM, _Node, _Vmid, null, null, null, _warnings.ToArray());
                                } else if (result == null) {
                                    result = JSONManager.PrepareErrorToSend(Operation.BKVM, ErrorCodes.BackupErrorDroppingDisk);
                                    GlobalFuntions.WriteError(((int)ErrorCodes.BackupErrorDroppingDisk).ToString(), "Error during the download of the disk");
                                }
                            }
                        }
                    }
                } else {
                    result = JSONManager.PrepareErrorToSend(Operation.BKVM, ErrorCodes.BackupErrorNoDiskFound);
                    GlobalFuntions.WriteError(((int)ErrorCodes.BackupErrorNoDiskFound).ToString(), "No disk to download");
                }
                // Stopped only on the path where the VM configuration was loaded.
                _stopwatch.Stop();
            }

            return result;
        }
    }
}

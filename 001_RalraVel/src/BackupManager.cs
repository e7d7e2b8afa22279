/*
 * Runs one backup of a virtual machine into a numbered folder under a destination root, and keeps
 * the old content of that folder aside until the run ends. DoBackup checks the parameters and the
 * destination first. MakeBackupFiles then gets network impersonation, reads or creates the per-VM
 * backupinfo.ibi file to choose the folder number, and PrepareBackupFolderWithDisasterCopy moves
 * any existing numbered folder to a _dc sibling. The work then goes to FullBackup,
 * IncremetalBackup or DifferentialBackup, and their JSON result decides whether
 * RestoreDisasterCopy puts the _dc folder back or DeleteDisasterCopy removes it. FullBackup gets
 * RefreshToken as a callback, and it updates the ticket that CurrentTicket exposes.
 */
using nsoftware.IPWorks;
using ProxMox.Properties;
using System;
using System.IO;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RalraVel {
    /// <summary>
    /// _backupCount, _disasterCopyPath and _objImp are filled during DoBackup and read again later
    /// in the same call.
    /// </summary>
    internal class BackupManager {
        private string _DestinationRootPath;
        /// <summary>
        /// -1 means the value was not supplied, and DoBackup refuses to run while it holds -1. The
        /// value is also compared with the MaxCopies and Last values stored in backupinfo.ibi to
        /// choose the next folder number.
        /// </summary>
        private int _MaxCopies = -1;
        /// <summary>
        /// Number of the folder this run writes to, formatted as three digits (2 becomes "002"). It
        /// starts at 1 and MakeBackupFiles sets it. A value of 1 makes DoBackup run a full backup
        /// whatever the backup type.
        /// </summary>
        private int _backupCount;
        /// <summary>
        /// Filled by ref through MakeBackupFiles with the "_dc" folder that holds the previous
        /// content of the numbered folder, or null when that folder was new. DoBackup reads it at
        /// the end to restore or delete that copy.
        /// </summary>
        private string _disasterCopyPath;

        private APIClient _apiClient;
        private ApiTicket _ticket;
        private SSHClient _sshClient;


        private string _backupType;
        private string _Vmid;
        private string _Node;
        private bool _makesnapshot;
        /// <summary>
        /// Disk config names to copy; FullBackup copies every disk when this is null.
        /// </summary>
        string[] _lsdisks;

        private string _ImperonationUsername;
        private String _ImperonationPassword;
        private String _NetWorkUsername;
        private String _NetWorkPassword;

        // API credentials for token refresh
        private string _apiUsername;
        private string _apiPassword;

        /// <summary>
        /// Impersonation context opened in MakeBackupFiles for the destination and disposed at the
        /// end of DoBackup.
        /// </summary>
        Impersonation _objImp;

        /// <summary>
        /// Only stores its arguments; nothing is checked here. DoBackup later rejects a null
        /// destination, VM id, node or type, and a MaxCopies of -1. The API username and password
        /// are optional, but without them RefreshToken cannot log in again.
        /// </summary>
        public BackupManager(string BackupType, int MaxCopies, APIClient ApiClient, ApiTicket Ticket, SSHClient SshClient, string nodeId, string VmID, string[] lsdisks, string DestinationPath, bool makesnapshot
                              , string ImperonationUsername, string ImperonationPassword
                              , string NetWorkUsername, string NetWorkPassword
                              , string apiUsername = null, string apiPassword = null
            ) {
            _DestinationRootPath = DestinationPath;
            _MaxCopies = MaxCopies;

            _apiClient = ApiClient;
            _ticket = Ticket;
            _sshClient = SshClient;

            _backupType = BackupType;
            _ticket = Ticket;
            _Vmid = VmID;
            _Node = nodeId;
            _backupCount = 1;
            _disasterCopyPath = null;
            _makesnapshot = makesnapshot;
            _lsdisks = lsdisks;

            _ImperonationUsername = ImperonationUsername;
            _ImperonationPassword = ImperonationPassword;
            _NetWorkUsername = NetWorkUsername;
            _NetWorkPassword = NetWorkPassword;

            _apiUsername = apiUsername;
            _apiPassword = apiPassword;
        }

        /// <summary>
        /// Gets the current API ticket (may have been refreshed).
        /// </summary>
        public ApiTicket CurrentTicket {
            // Returns the ticket that RefreshToken stored last, so a caller can keep using a
            // ticket renewed during the backup.
            get { return _ticket; }
        }

        /// <summary>
        /// Attempts to refresh the API token using stored credentials.
        /// </summary>
        private ApiTicket RefreshToken() {
            // Without both credentials no login is tried and null is returned, which
            // FullBackup.EnsureValidTicket treats as a failed refresh.
            if (string.IsNullOrEmpty(_apiUsername) || string.IsNullOrEmpty(_apiPassword)) {
                GlobalFuntions.WriteWarning("Cannot refresh token: API credentials not available");
                return null;
            }

            GlobalFuntions.WriteLog("Refreshing API token...");

            try {
                ApiTicket newTicket = new ApiTicket();
                string err = null;
                string loginResponse = null;

                // Login fills newTicket and loginResponse through ref. The new ticket replaces
                // _ticket only when the login succeeds.
                bool ok = _apiClient.Login(_apiUsername, _apiPassword, ref newTicket, ref err, ref loginResponse);

                if (ok) {
                    _ticket = newTicket;
                    GlobalFuntions.WriteLog("API token refreshed successfully");
                    return newTicket;
                } else {
                    GlobalFuntions.WriteError(((int)ErrorCodes.TokenRefreshFailed).ToString(),
                        $"Token refresh failed: {loginResponse}");
                    return null;
                }
            } catch (Exception ex) {
                // Any exception from the login is logged and turned into null, so the callback
                // does not throw into FullBackup.
                GlobalFuntions.WriteError(((int)ErrorCodes.TokenRefreshFailed).ToString(),
                    $"Exception during token refresh: {ex.Message}");
                return null;
            }
        }
        /// <summary>
        /// Deletes the disaster copy folder if it exists.
        /// </summary>
        private bool DeleteDisasterCopy(string disasterCopyPath, ref int errorCode) {
            // A null or blank path means the numbered folder was new, so there is nothing to
            // remove and the call counts as success.
            if (string.IsNullOrWhiteSpace(disasterCopyPath)) {
                GlobalFuntions.WriteLog("DeleteDisasterCopy: no disasterCopyPath provided, nothing to delete.");
                return true;
            }

            try {
                DirectoryInfo dir = new DirectoryInfo(disasterCopyPath);

                if (!dir.Exists) {
                    GlobalFuntions.WriteLog($"DeleteDisasterCopy: folder {disasterCopyPath} does not exist, nothing to delete.");
                    return true;
                }

                GlobalFuntions.WriteLog($"DeleteDisasterCopy: deleting folder {disasterCopyPath}");
                // The recursive delete removes the whole previous backup, and only once the new
                // run has succeeded.
                dir.Delete(true);
                return true;
            } catch (Exception ex) {
                // A failure here is reported only through errorCode and the false return; DoBackup
                // logs a warning and keeps the backup result as it is.
                GlobalFuntions.WriteError(((int)ErrorCodes.DiskErrorCreationBackupPath).ToString(),
                    $"DeleteDisasterCopy: error deleting {disasterCopyPath}: {ex.Message}");
                errorCode = (int)ErrorCodes.DiskErrorCreationBackupPath;
                return false;
            }
        }
        /// <summary>
        /// Create backup folder and, if it already exists, move it to xxx_dc for disaster recovery.
        /// </summary>
        private bool PrepareBackupFolderWithDisasterCopy(string baseBackupRoot,
                                                 int backupCount,
                                                 ref string backupPath,
                                                 ref string disasterCopyPath,
                                                 ref int ErrorCode) {
            // Both outputs are cleared first so the caller never sees paths left over from an
            // earlier call.
            backupPath = null;
            disasterCopyPath = null;

            try {
                // Base path for current backup
                backupPath = Path.Combine(baseBackupRoot, backupCount.ToString("000")); // e.g. ...\VM_NAME\001

                GlobalFuntions.WriteLog($"Preparing backup folder {backupPath}");

                // Example: root ...\100 with count 2 gives ...\100\002. If 002 is absent it is
                // created and there is no disaster copy. If it exists, it is renamed to 002_dc and
                // an empty 002 is created, so the new run never writes into the old files.
                if (!Directory.Exists(backupPath)) {
                    // First backup for this incremental set
                    Directory.CreateDirectory(backupPath);
                    disasterCopyPath = null;
                } else {
                    // Backup folder already exists: this is a new full/differential run
                    // without deleting existing content -> we must move it aside
                    disasterCopyPath = backupPath + "_dc";

                    // Cleanup old disaster copy if already exists
                    if (Directory.Exists(disasterCopyPath)) {
                        // An older _dc folder from an earlier run is deleted first, because
                        // Directory.Move fails when the target already exists.
                        GlobalFuntions.WriteLog($"Deleting old disaster copy {disasterCopyPath}");
                        Directory.Delete(disasterCopyPath, true);
                    }

                    GlobalFuntions.WriteLog($"Moving existing backup folder {backupPath} to disaster copy {disasterCopyPath}");

                    // Move current folder to disaster path
                    Directory.Move(backupPath, disasterCopyPath);

                    // Create a fresh empty folder to restart from now
                    GlobalFuntions.WriteLog($"Recreating empty backup folder {backupPath}");
                    Directory.CreateDirectory(backupPath);
                }

                if (!Directory.Exists(backupPath)) // if here, we could not create backup folder,trigger the error when we return back
                {
                    GlobalFuntions.WriteError(((int)ErrorCodes.ErrorCreationBackupPath).ToString(), "Error during destination path creation");
                    ErrorCode = (int)ErrorCodes.DiskErrorCreationBackupPath;
                    return false;
                }

                return true;
            } catch (Exception ex) {
                GlobalFuntions.WriteError(((int)ErrorCodes.DiskErrorCreationBackupPath).ToString(),
                    $"Error during disaster copy / backup folder creation: {ex.Message}");
                ErrorCode = (int)ErrorCodes.DiskErrorCreationBackupPath;
                // Clearing both paths means DoBackup will neither restore nor delete a disaster
                // copy after this failure.
                backupPath = null;
                disasterCopyPath = null;
                return false;
            }
        }

        /// <summary>
        /// Prepares everything a run needs before any data is copied, and chooses the folder
        /// number. On success, backupPath is the numbered folder, disasterCopyPath is the _dc copy
        /// or null, and BackupConfigFile is the backupinfo.ibi path. On failure, ErrorCode says
        /// why.
        /// </summary>
        private bool MakeBackupFiles(ref string backupPath, ref string disasterCopyPath, ref string BackupConfigFile, ref int ErrorCode) {
            bool retVal = false;

            backupPath = null;
            disasterCopyPath = null;
            BackupConfigFile = null;
            ErrorCode = 0;

            // We want to impersonate when we are making the path and writing to it
            _objImp = NetworkUtility.getNetworkImpersonationRights(_DestinationRootPath, _ImperonationUsername, _ImperonationPassword, _NetWorkUsername, _NetWorkPassword, out ErrorCode);

            // The write test runs only when impersonation succeeded, so ErrorCode holds the first
            // of the two failures.
            if (ErrorCode == (int)ErrorCodes.NoError) {
                // Let GlobalFunctions do Universal file writing tester with proper ERrorCode return
                ErrorCode = GlobalFuntions.TryToWritePath(_DestinationRootPath);
            }

            if (ErrorCode != (int)ErrorCodes.NoError) {

                return (false);
            }

            string VMBackupRoot = null;
            try {
                // Each VM has its own folder under the root, named by its id. It holds
                // backupinfo.ibi and the numbered folders.
                VMBackupRoot = Path.Combine(this._DestinationRootPath, this._Vmid);
                BackupConfigFile = Path.Combine(VMBackupRoot, "backupinfo.ibi");

                if (!Directory.Exists(VMBackupRoot)) {
                    GlobalFuntions.WriteLog("Creating " + VMBackupRoot + " folder");
                    Directory.CreateDirectory(VMBackupRoot);
                }
                if (File.Exists(BackupConfigFile)) {
                    GlobalFuntions.WriteLog("File " + BackupConfigFile + " exist");
                    IniFile ini = new IniFile(BackupConfigFile, true);

                    string backuptype = ini.IniReadValue("CONFIG", "Type", "");
                    string maxC = ini.IniReadValue("CONFIG", "MaxCopies", "");

                    GlobalFuntions.WriteLog("Check backup configuration file");

                    // Reading the existing configuration
                    if (!string.IsNullOrEmpty(backuptype) && !string.IsNullOrEmpty(maxC)) {
                        // int.Parse throws on a non-numeric MaxCopies; the catch below reports
                        // that as DiskErrorCreationBackupPath.
                        int maxCn = int.Parse(maxC);
                        // An existing set is continued only when both the type and MaxCopies match
                        // the request; any difference stops the run, so two sets are never mixed
                        // in one folder.
                        if (_backupType == backuptype && _MaxCopies == maxCn) {
                            int last;
                            if (int.TryParse(ini.IniReadValue("CONFIG", "Last", "0"), out last)) {
                                // Worked example with MaxCopies 3: Last "001" gives folder 2, and
                                // Last "002" gives folder 3. Last "003" fails 3 > 3 and wraps to
                                // folder 1. A Last of zero or one that cannot be parsed also gives
                                // 1, and folder 1 makes DoBackup run a full backup.
                                if (last > 0 && _MaxCopies > last) {
                                    _backupCount = last + 1;
                                } else {
                                    _backupCount = 1;
                                }
                            } else {
                                _backupCount = 1;
                            }
                            retVal = true;
                        } else {
                            GlobalFuntions.WriteError(((int)ErrorCodes.ErrorCreationBackupPath).ToString(), "The existing backup is different from the requested one");
                            ErrorCode = (int)ErrorCodes.DiskErrorCreationBackupPath;
                            retVal = false;
                        }
                    } else {
                        // Missing IBI, let's recreate
                        _backupCount = 1;
                        // When Type or MaxCopies is missing, the set restarts at folder 1 and the
                        // header keys are written again.
                        ini.IniWriteValue("CONFIG", "Node", _Node);
                        ini.IniWriteValue("CONFIG", "VMid", _Vmid);
                        ini.IniWriteValue("CONFIG", "Type", _backupType);
                        ini.IniWriteValue("CONFIG", "MaxCopies", _MaxCopies.ToString());
                        retVal = true;
                    }
                } else {
                    // First backup for this VM
                    _backupCount = 1;
                    // Only the header keys are written here; FullBackup adds Last and a section
                    // for each folder after a successful run.
                    IniFile ini = new IniFile(BackupConfigFile, true);
                    ini.IniWriteValue("CONFIG", "Node", _Node);
                    ini.IniWriteValue("CONFIG", "VMid", _Vmid);
                    ini.IniWriteValue("CONFIG", "Type", _backupType);
                    ini.IniWriteValue("CONFIG", "MaxCopies", _MaxCopies.ToString());
                    retVal = true;
                }
            } catch (Exception Ex) {
                GlobalFuntions.WriteError(((int)ErrorCodes.ErrorCreationBackupPath).ToString(), "MakeBackupFiles EX: " + Ex.Message);
                ErrorCode = (int)ErrorCodes.DiskErrorCreationBackupPath;
                retVal = false;
                backupPath = null;
            }

            // The folder is prepared only after the config file check has passed, so a mismatched
            // set leaves the existing folders untouched.
            if (retVal) {
                // ============================================================
                // Create backup folder EN + DISASTER RECOVERY PATH
                // ============================================================
                if (VMBackupRoot != null &&
                    !PrepareBackupFolderWithDisasterCopy(VMBackupRoot, _backupCount, ref backupPath, ref disasterCopyPath, ref ErrorCode)) {
                    return false;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Undoes PrepareBackupFolderWithDisasterCopy after a failed run. The partly written
        /// numbered folder is deleted first, and then the _dc folder is renamed back into its
        /// place. The delete must come first, because MoveTo fails when the destination already
        /// exists.
        /// </summary>
        private bool RestoreDisasterCopy(string destinationPath, string disasterCopyPath, ref int errorCode) {
            try {
                DirectoryInfo disasterDir = new DirectoryInfo(destinationPath);

                // eliminate the broken backup path if exists 
                if (disasterDir.Exists) {
                    GlobalFuntions.WriteLog($"Deleting broken backup folder {destinationPath}");
                    disasterDir.Delete(true);
                }

                // no disaster copy, this is a full backupPath, exit positive without doing nothing
                if (string.IsNullOrEmpty(disasterCopyPath)) {
                    GlobalFuntions.WriteLog("No disaster copy path provided, nothing to restore.");
                    return true;
                }

                DirectoryInfo sourceDir = new DirectoryInfo(disasterCopyPath);
                if (!sourceDir.Exists) {
                    // it's no problem : exit positive without doing nothing else!
                    GlobalFuntions.WriteLog($"Disaster copy folder {disasterCopyPath} does not exist, nothing to restore.");
                    return true;
                }

                // move and rename "xxx_dc" in "xxx"
                GlobalFuntions.WriteLog($"Restoring disaster copy {disasterCopyPath} to {destinationPath}");
                sourceDir.MoveTo(destinationPath);

                return true;
            } catch (Exception ex) {
                GlobalFuntions.WriteError(((int)ErrorCodes.DiskErrorCreationBackupPath).ToString(),
                    $"Error during disaster copy restore: {ex.Message}");
                errorCode = (int)ErrorCodes.DiskErrorCreationBackupPath;
                return false;
            }
        }

        /// <summary>
        /// Returns the JSON result of the run: either the data from the backup class or an error
        /// built by JSONManager. The abort check is repeated before the long steps, and a non-null
        /// value from ControlIfAbortedByUser ends the run and becomes the result.
        /// </summary>
        public string DoBackup() {
            string result = null;
            string backupPath = null;
            string BackupConfigFile = null;

            result = GlobalFuntions.ControlIfAbortedByUser(Operation.BKVM);

            if (result == null) {
                // A MaxCopies of -1 is treated as missing, the same as the null strings.
                if (_DestinationRootPath == null || _Vmid == null || _Node == null || _backupType == null || _MaxCopies == -1) {
                    result = JSONManager.PrepareErrorToSend(Operation.BKVM, ErrorCodes.BackupErrorDestinationParameter);
                    int errCode = (int)ErrorCodes.BackupErrorDestinationParameter;
                    GlobalFuntions.WriteError(errCode.ToString(), "Invalid backup parameters");
                } else {
                    PipeManager.SendOperationStatus(Operation.BKVM, null, null, null, ProgressCodes.ActiveBackupLookingBackup);

                    GlobalFuntions.WriteLog("Check if destination path " + _DestinationRootPath + " exists ");

                    // This check runs before MakeBackupFiles sets up impersonation, so it uses the
                    // process's own identity.
                    if (!System.IO.Path.Exists(_DestinationRootPath)) {
                        result = JSONManager.PrepareErrorToSend(Operation.BKVM, ErrorCodes.BackupErrorDestinationDoNotExist);
                        int errCode = (int)ErrorCodes.BackupErrorDestinationDoNotExist;
                        GlobalFuntions.WriteError(errCode.ToString(), "Backup path doesn't exists");
                    } else {
                        result = GlobalFuntions.ControlIfAbortedByUser(Operation.BKVM);

                        if (result == null) {
                            PipeManager.SendOperationStatus(Operation.BKVM, null, null, null, ProgressCodes.ActiveBackupDestinationPath);

                            GlobalFuntions.WriteLog("Making destination path ");
                            int errorMakeBackupFile = (int)ErrorCodes.NoError;

                            // _disasterCopyPath is filled here by ref so that the restore or
                            // delete step at the end can find it.
                            if (!MakeBackupFiles(ref backupPath, ref _disasterCopyPath, ref BackupConfigFile, ref errorMakeBackupFile)) {
                                result = JSONManager.PrepareErrorToSend(Operation.BKVM, errorMakeBackupFile);
                                GlobalFuntions.WriteError(errorMakeBackupFile.ToString(), "Failed during backup path and files creation");
                            } else if (backupPath != null && BackupConfigFile != null) {
                                GlobalFuntions.WriteStatusInfo("BackupNumber", _backupCount.ToString());

                                // Folder 1 always gets a full backup, whatever _backupType says.
                                // RefreshToken is passed in so FullBackup can renew the ticket
                                // before it removes its snapshot.
                                if (_backupCount == 1) {
                                    PipeManager.SendOperationStatus(Operation.BKVM, _Node, _Vmid, null, ProgressCodes.ActiveBackupBackupConfiguration);
                                    GlobalFuntions.WriteLog("Try to Make full backup of " + _Node + "/" + _Vmid + " to " + _DestinationRootPath);
                                    // Pass token refresh callback
                                    FullBackup DA = new FullBackup(_backupCount, _apiClient, _ticket, _sshClient, _Node, _Vmid, _lsdisks, BackupConfigFile, backupPath, _disasterCopyPath, _makesnapshot, RefreshToken);
                                    result = DA.MakeBackup();
                                } else {
                                    // The folder already exists after
                                    // PrepareBackupFolderWithDisasterCopy, so this call changes
                                    // nothing in that case.
                                    Directory.CreateDirectory(backupPath);

                                    switch (_backupType) {
                                        case BackupTypes.Full:
                                            PipeManager.SendOperationStatus(Operation.BKVM, _Node, _Vmid, null, ProgressCodes.ActiveBackupBackupConfiguration);
                                            GlobalFuntions.WriteLog("Try to Make full backup of " + _Node + "/" + _Vmid + " to " + _DestinationRootPath);
                                            // Pass token refresh callback
                                            FullBackup DA2 = new FullBackup(_backupCount, _apiClient, _ticket, _sshClient, _Node, _Vmid, _lsdisks, BackupConfigFile, backupPath, _disasterCopyPath, _makesnapshot, RefreshToken);
                                            result = DA2.MakeBackup();
                                            break;

                                        // Incremental and differential runs get the destination
                                        // root in the constructor and the numbered folder as the
                                        // MakeBackup argument. Neither gets the token refresh
                                        // callback.
                                        case BackupTypes.Incremental:
                                            GlobalFuntions.WriteLog("Try to Make Incremental backup of " + _Node + "/" + _Vmid + " to " + _DestinationRootPath);
                                            IncremetalBackup DD = new IncremetalBackup(_backupCount, _apiClient, _ticket, _sshClient, _Node, _Vmid, _lsdisks, BackupConfigFile, _DestinationRootPath, _disasterCopyPath, _makesnapshot);
                                            result = DD.MakeBackup(backupPath);
                                            break;

                                        case BackupTypes.Differential:
                                            GlobalFuntions.WriteLog("Try to Make Differential backup of " + _Node + "/" + _Vmid + " to " + _DestinationRootPath);
                                            DifferentialBackup DEd = new DifferentialBackup(_backupCount, _apiClient, _ticket, _sshClient, _Node, _Vmid, _lsdisks, BackupConfigFile, _DestinationRootPath, _makesnapshot);
                                            result = DEd.MakeBackup(backupPath);
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // =========================================================
            // ANALIZE RESULT AND RESTORE DISASTER COPY IF NEEDED
            // =========================================================
            int errCodeParsed;
            string msgParsed;
            // An error result means the previous content of the numbered folder is brought back
            // from _dc. A success result means that copy is no longer needed and is removed.
            if (JSONManager.JsonResultHasError(result, out errCodeParsed, out msgParsed)) {
                // FULL or DIFFERENTIAL: we previously moved the backup folder to xxx_dc
                // If we have errors, we restore the original folder.
                if (backupPath != null && _disasterCopyPath != null) {
                    int restoreError = (int)ErrorCodes.NoError;
                    // A restore failure is only logged, so the returned result still reports the
                    // backup error, not the restore error.
                    bool restored = RestoreDisasterCopy(backupPath, _disasterCopyPath, ref restoreError);
                    if (!restored) {
                        GlobalFuntions.WriteWarning("Disaster recovery path not restored : " + _disasterCopyPath);
                    }
                }
            } else {
                // If everything went OK, we remove the disaster copy.
                if (_disasterCopyPath != null) {
                    int deleteError = (int)ErrorCodes.NoError;
                    // A delete failure is logged as a warning and does not turn a successful
                    // backup into an error.
                    bool deleted = DeleteDisasterCopy(_disasterCopyPath, ref deleteError);
                    if (!deleted) {
                        GlobalFuntions.WriteWarning("Disaster recovery path not deleted : " + _disasterCopyPath);
                    }
                }
            }

            try {
                // _objImp is disposed last so that impersonation also covers the restore or delete
                // of the _dc folder. An exception here is swallowed so it cannot replace the
                // result.
                if (_objImp != null) {
                    _objImp.Dispose();
                }
            } catch {
                // we do not worry if something goes wrong here, and we don't want to change the backup result
            }

            return result;
        }
    }
}

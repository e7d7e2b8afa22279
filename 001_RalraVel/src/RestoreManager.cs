using System;
using System.Collections.Generic;
using System.IO;

namespace RalraVel
{
    /// <summary>
    /// Runs one restore, the counterpart of BackupManager: abort check, network/impersonation
    /// rights for the backup path, a check that the path exists, then FullRestore from that
    /// folder (the numbered backup folder holding VirtualMachineConfig.ibc and the disk files;
    /// every numbered folder holds a complete copy, whatever the backup type). Returns the reply.
    /// </summary>
    internal class RestoreManager
    {
        private APIClient _apiClient;
        private ApiTicket _ticket;
        private SSHClient _sshClient;
        private string _Node;
        private string _VmName;
        private List<VirtualMachieDisk> _Disks;
        private string _backupType;
        private string _BackupPath;

        private string _ImperonationUsername;
        private string _ImperonationPassword;
        private string _NetWorkUsername;
        private string _NetWorkPassword;

        public RestoreManager(APIClient ApiClient, ApiTicket Ticket, SSHClient SshClient, string node, string vmName, List<VirtualMachieDisk> disks, string backupType, string backupPath
                              , string ImperonationUsername, string ImperonationPassword
                              , string NetWorkUsername, string NetWorkPassword)
        {
            _apiClient = ApiClient;
            _ticket = Ticket;
            _sshClient = SshClient;
            _Node = node;
            _VmName = vmName;
            _Disks = disks;
            _backupType = backupType;
            _BackupPath = backupPath;
            _ImperonationUsername = ImperonationUsername;
            _ImperonationPassword = ImperonationPassword;
            _NetWorkUsername = NetWorkUsername;
            _NetWorkPassword = NetWorkPassword;
        }

        public string DoRestore()
        {
            string result = GlobalFuntions.ControlIfAbortedByUser(Operation.REVM);
            if (result != null)
            {
                return result;
            }

            int errorCode;
            Impersonation objImp = NetworkUtility.getNetworkImpersonationRights(_BackupPath, _ImperonationUsername, _ImperonationPassword, _NetWorkUsername, _NetWorkPassword, out errorCode);
            try
            {
                if (errorCode != ErrorCodes.NoError)
                {
                    result = JSONManager.PrepareErrorToSend(Operation.REVM, errorCode);
                }
                else if (!Directory.Exists(_BackupPath))
                {
                    GlobalFuntions.WriteError(ErrorCodes.SOURCEPATH.ToString(), "Restore path " + _BackupPath + " doesn't exist");
                    result = JSONManager.PrepareErrorToSend(Operation.REVM, ErrorCodes.SOURCEPATH);
                }
                else
                {
                    GlobalFuntions.WriteLog("Restore " + _backupType + " backup from " + _BackupPath);
                    FullRestore restore = new FullRestore(_apiClient, _ticket, _sshClient, _Node, _VmName, _Disks, _BackupPath);
                    result = restore.MakeRestore();
                }
            }
            finally
            {
                objImp?.Dispose();
            }
            return result;
        }
    }
}

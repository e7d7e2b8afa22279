namespace RalraVel {
    /// <summary>
    /// Holds the same inputs as the other backup types; MakeBackup writes a complete copy of the
    /// selected disks into the numbered folder it is given, as FullBackup does.
    /// </summary>
    public class DifferentialBackup
    {
        private string _DestinationRootPath;
        private int _backupCount;
        private string _disasterCopyPath;

        private APIClient _apiClient;
        private ApiTicket _ticket;
        private SSHClient _sshClient;
        private string _Vmid;
        private string _Node;
        private string _BackupConfigFile;
        private string[] _lsdisk;
        private bool _makesnapshot;

        public DifferentialBackup(int BackupCount, APIClient ApiClient, ApiTicket Ticket, SSHClient SshClient, string nodeId, string VmID, string[] lsdisk, string BackupConfigFile, string DestinationPath, bool makesnapshot)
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
            _lsdisk = lsdisk;
            _makesnapshot = makesnapshot;
        }
        /// <summary>
        /// destinationPath is the numbered folder of this run.
        /// </summary>
        public string MakeBackup(string destinationPath)
        {
            return new FullBackup(_backupCount, _apiClient, _ticket, _sshClient, _Node, _Vmid, _lsdisk, _BackupConfigFile, destinationPath, _disasterCopyPath, _makesnapshot).MakeBackup();
        }
    }
}

namespace RalraVel {
    /// <summary>
    /// Holds the same inputs as the other backup types, but MakeBackup returns an empty string
    /// without doing any work.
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

        public DifferentialBackup(int BackupCount, APIClient ApiClient, ApiTicket Ticket, SSHClient SshClient, string nodeId, string VmID, string BackupConfigFile, string DestinationPath)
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
        }
        /// <summary>
        /// destinationPath is not used here.
        /// </summary>
        public string MakeBackup(string destinationPath)
        {
            return string.Empty;
        }
    }
}

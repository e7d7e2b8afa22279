using System;

namespace RalraVel
{
    /// <summary>
    /// Error codes of the replies OperationManager builds itself; they are the first six
    /// ErrorCodes values under the names OperationManager uses.
    /// </summary>
    internal static class ErrorCode
    {
        internal const int Operation = ErrorCodes.NOOP;
        internal const int Login = ErrorCodes.NOTLOGINED;
        internal const int Error = ErrorCodes.LOGINERR;
        internal const int Unknown = ErrorCodes.UNKNOWOPERATION;
        internal const int Warning = ErrorCodes.OPFAILED;
        internal const int Parameters = ErrorCodes.NOLOGINPAR;
    }

    /// <summary>
    /// INFOSTATUS steps of a backup sent through PipeManager.SendOperationStatus; the values are
    /// the InfoStatusCodes of the same steps.
    /// </summary>
    internal static class ProgressCodes
    {
        internal const int ActiveBackupLookingBackup = InfoStatusCodes.CHECKDESTPATH;
        internal const int ActiveBackupDestinationPath = InfoStatusCodes.MAKEDESTPATH;
        internal const int ActiveBackupBackupConfiguration = InfoStatusCodes.STARTFULLBACKUP;
        internal const int ActiveBackupVMConfiguration = InfoStatusCodes.LOADVMCONF;
        internal const int ActiveBackupBackupDisk = InfoStatusCodes.CHECKVMDISKS;
        internal const int ActiveBackupDownloadVMConfigurationFile = InfoStatusCodes.DOWNLOADVMCONF;
        internal const int ActiveBackupSnapshot = InfoStatusCodes.CREATEVMSNAPSHOT;
        internal const int ActiveBackupDownloadingDiskConfiguration = InfoStatusCodes.STARTDOWNLOADDISK;
    }

    /// <summary>
    /// Status of the freeze/suspend and snapshot steps of a backup.
    /// </summary>
    internal enum OperationStatus
    {
        VmSnapshotRemove = InfoStatusCodes.REMOVESNAPSHOT,
        VmSuspendStep1 = InfoStatusCodes.FREEZE,
        VmSuspendStep2 = InfoStatusCodes.THAW,
        VmSnapshot = InfoStatusCodes.INITSNAPSHOT,
    }

    /// <summary>
    /// Status sent while a snapshot create or remove task is polled.
    /// </summary>
    internal enum CStatus
    {
        QUERY_REMOVE_SNAP = InfoStatusCodes.REMOVESNAPSHOT,
        SAVING_VM_STATE = InfoStatusCodes.INITSNAPSHOT,
    }

    /// <summary>
    /// Status of the PROGOP lines sent during disk transfers.
    /// </summary>
    internal enum ProgressTime
    {
        DOWNLOAD_VM = InfoStatusCodes.DOWNLOADINGDISK,
        UPLOAD_VM = InfoStatusCodes.UPLOADINGDISK,
        UNZIP_VM = InfoStatusCodes.UPLOADINGRAW,
    }

    /// <summary>
    /// Log codes of SSH command failures.
    /// </summary>
    internal enum ReturnCodes
    {
        OP_ERROR = 1,
        IN_ERROR = 2,
    }

    /// <summary>
    /// Log codes of web API failures.
    /// </summary>
    internal enum CExitCodes
    {
        ERR_PROXMOX_GENERIC = 1,
        ERR_PROXMOX_HOST_UNREACHABLE = 2,
        ERR_PROXMOX_IPBACKUP_LOGIN = 3,
    }

    /// <summary>
    /// Log codes of failed VM operations.
    /// </summary>
    internal enum APIErrorsCode
    {
        MakeSnaphot = 1,
        SaveVMConfig = 2,
        CreateVirtualMachine = 3,
    }

    /// <summary>
    /// Gets a fresh API ticket during a long backup; null when it cannot.
    /// </summary>
    internal delegate ApiTicket TokenRefreshDelegate();
}

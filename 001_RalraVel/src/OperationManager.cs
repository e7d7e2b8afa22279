/*
 * Turns each JSON request message into one operation against a host's API and returns the JSON
 * reply text. DoOperation parses the message, reads "op", sets up logging on first use, refuses
 * every operation but login until a login has succeeded, checks for a user abort and then
 * dispatches to a private handler. Login creates the APIClient, ticket and SSHClient that the
 * other handlers share through fields, and BackupVm and RestoreVM pass that session to
 * BackupManager and RestoreManager. GetListVMDet sends one line per virtual machine to the client
 * while it runs, and the static helpers build a machine's disk list from its configuration.
 */
using System;
using System.Collections.Generic;

namespace RalraVel
{
    /// <summary>
    /// Holds one login session across calls: every handler reads the client, ticket and credential
    /// fields set by Login. DoOperation is the only public instance entry, so handlers run one
    /// request at a time on the caller's thread and share this state without further coordination.
    /// </summary>
    public class OperationManager
    {
        /// <summary>
        /// Gate checked by DoOperation: while false, every operation except DoLogin is answered
        /// with a Login error. Login sets it to false before each attempt, so a failed re-login
        /// also blocks later operations.
        /// </summary>
        bool isLogged = false;
        /// <summary>
        /// Session ticket passed to every API call. Login replaces it on each attempt, and BackupVm
        /// overwrites it with the ticket the BackupManager holds when the backup finishes.
        /// </summary>
        ApiTicket? ticket = null;
        APIClient? apiClient = null;
        /// <summary>
        /// Created only after a successful login; BackupVm and RestoreVM refuse to run while it is
        /// null, even when the API client and ticket exist.
        /// </summary>
        SSHClient? sshClient = null;
        /// <summary>
        /// API credentials kept only after a successful login and handed on to BackupManager;
        /// RestoreManager does not receive them.
        /// </summary>
        string? _apiUsername = null;
        string? _apiPassword = null;


        /// <summary>
        /// Optional impersonation credentials, written directly while Login reads its request,
        /// whether or not the login then succeeds. A later login that omits the section leaves the
        /// earlier values in place. They are passed on to both backup and restore.
        /// </summary>
        string? ImperonationUsername = null;
        string? ImperonationPassword = null;
        /// <summary>
        /// Optional network credentials with the same lifetime as the impersonation pair: set
        /// during Login parsing, kept across logins that omit them, and forwarded to BackupManager
        /// and RestoreManager.
        /// </summary>
        string? NetWorkUsername = null;
        string? NetWorkPassword = null;

        /// <summary>
        /// Reads host, port, username and password plus the optional AccountSSH, Impersonation and
        /// Network sections from the request, logs in through a new APIClient and, on success,
        /// opens the SSH client and fetches the host version. Returns the reply text: a DoLogin
        /// data message on success, or an error message whose code is Error for a refused login and
        /// Parameters when any of the four main values is missing.
        /// </summary>
        string? Login(nsoftware.IPWorks.JSON json)
        {
            string? error = null;
            string? host = null;
            string? port = null;
            string? username = null;
            string? password = null;
            string? sshPort = null;
            string? sshUser = null;
            string? sshPassword = null;

            // Each lookup only assigns when the path exists, so an absent key leaves the local
            // null; that null is what the credential check below tests. An empty string is not
            // null and passes that check.
            if (json.TryXPath("$.host"))
            {
                host = json.XText;
            }
            if (json.TryXPath("$.port"))
            {
                port = json.XText;
            }
            if (json.TryXPath("$.username"))
            {

                username = json.XText;
            }
            if (json.TryXPath("$.password"))
            {
                password = json.XText;
            }
            // The SSH section is optional; its three values default to null and are only used when
            // a username is present in it.
            if (json.HasXPath("$.AccountSSH"))
            {
                if (json.TryXPath("$.AccountSSH.username"))
                {

                    sshUser = json.XText;
                }
                if (json.TryXPath("$.AccountSSH.password"))
                {
                    sshPassword = json.XText;
                }
                if (json.TryXPath("$.AccountSSH.port"))
                {
                    sshPort = json.XText;
                }
            }

            // Unlike the SSH values, these go straight into fields, so they outlive this call and
            // are in place before the login result is known.
            if (json.HasXPath("$.Impersonation"))
            {
                if (json.TryXPath("$.Impersonation.username"))
                {

                    ImperonationUsername = json.XText;
                }
                if (json.TryXPath("$.Impersonation.password"))
                {

                    ImperonationPassword = json.XText;
                }
            }

            if (json.HasXPath("$.Network"))
            {
                if (json.TryXPath("$.Network.username"))
                {

                    NetWorkUsername = json.XText;
                }
                if (json.TryXPath("$.Network.password"))
                {

                    NetWorkPassword = json.XText;
                }
            }

            // Cleared before the credential check so that a repeated login that fails or lacks
            // parameters leaves the session marked as not logged in.
            isLogged = false;
            // All four values are required; missing any one of them skips the network call and
            // produces a Parameters error.
            if (host != null && port != null && username != null && password != null)
            {

                // Progress is reported through the pipe before the attempt and again, with a
                // different status code, after a successful login.
                PipeManager.SendOperationStatus(Operation.DoLogin, null, null, null, 0);

                GlobalFuntions.WriteLog("Try to login with host " + host);
                // A new client and an empty ticket are created on every attempt, replacing any
                // earlier session; Login fills the ticket through its ref parameter.
                apiClient = new APIClient(host, port);
                ticket = new ApiTicket();

                string? errCode = null;
                string? reason = null;
                // On failure, reason may carry the host's message; errCode is filled by the call
                // but not read here.
                if (apiClient.Login(username, password, ref ticket, ref errCode, ref reason))
                {
                    // The credentials are kept only now, after the host has accepted them, for
                    // later use by BackupManager.
                    _apiUsername = username;
                    _apiPassword = password;
                    isLogged = true;
                    PipeManager.SendOperationStatus(Operation.DoLogin, null, null, null, 1);
                    GlobalFuntions.WriteLog("Successfully logged in to the host " + host);
                    // SSH uses the AccountSSH username with its password and port (either may
                    // still be null) when that username was given; otherwise it reuses the API
                    // username and password with no port. For example, a request with only
                    // "AccountSSH": {"username": "u2"} gives SSHClient(host, "u2", null, null).
                    if (sshUser != null)
                    {
                        sshClient = new SSHClient(host, sshUser, sshPassword, sshPort);
                    }
                    else
                    {
                        sshClient = new SSHClient(host, username, password, null);
                    }

                    //TO GET AND SEND VERSION
                    GlobalVars.HostVersion = apiClient.GetVersion(ticket);
                    // The version read just above is cached in GlobalVars.HostVersion, so a later
                    // GETVerHost is answered without a host call. When the version is null,
                    // dataJsonToSend stays null and the success reply carries no data payload.
                    string? dataJsonToSend = null;
                    if (GlobalVars.HostVersion != null)
                    {
                        GlobalFuntions.WriteStatusInfo("HostVersion", GlobalVars.HostVersion);

                        // Builds {"data":{"version":"<HostVersion>"}} with the JSON writer, which
                        // is the same shape GetVersion and DoOperation produce for GETVerHost.
                        var dataJSONToSendVersion = JSONManager.InitializeJSON(false);
                        dataJSONToSendVersion.StartObject();
                        dataJSONToSendVersion.PutName("data");
                        dataJSONToSendVersion.StartObject();
                        dataJSONToSendVersion.PutProperty("version", GlobalVars.HostVersion, nsoftware.IPWorks.JSONValTypes.jsString);
                        dataJSONToSendVersion.EndObject();
                        dataJSONToSendVersion.EndObject();
                        dataJSONToSendVersion.Flush();
                        dataJsonToSend = dataJSONToSendVersion.OutputData;
                    }

                    //END

                    error = JSONManager.PrepareDataToSend(Operation.DoLogin, null, null, null, null, dataJsonToSend, null);
                }
                else if (reason != null)
                {
                    // The host's reason text is both logged and returned to the client inside the
                    // error message.
                    GlobalFuntions.WriteError(ErrorCode.Error.ToString(), reason);

                    error = JSONManager.PrepareErrorToSend(Operation.DoLogin, ErrorCode.Error, reason);
                }
                else
                {
                    // Without a reason, the log gets a fixed text and the client gets an Error
                    // code with no message.
                    GlobalFuntions.WriteError(ErrorCode.Error.ToString(), "Failed to login");

                    error = JSONManager.PrepareErrorToSend(Operation.DoLogin, ErrorCode.Error, null);
                }
            }
            else
            {
                // Reached when any of host, port, username or password is absent from the request.
                GlobalFuntions.WriteError(ErrorCode.Parameters.ToString(), "Missing login credential(s)");
                error = JSONManager.PrepareErrorToSend(Operation.DoLogin, ErrorCode.Parameters, null);
            }

            return error;
        }

        /// <summary>
        /// Fetches the host version on request; the reply carries it as {"data":{"version":...}}.
        /// </summary>
        string? GetVersion()
        {

            string? error = null;
            // The status is sent before the login check, so the client sees progress even when the
            // request is refused.
            PipeManager.SendOperationStatus(Operation.GETVerHost, null, null, null, 3);
            GlobalFuntions.WriteLog("Try to get host version");
            // Both the ticket and the client are needed; they are set together in Login, so either
            // is null only when no login attempt was made.
            if (ticket != null && apiClient != null)
            {
                string? version = apiClient.GetVersion(ticket);
                if (version != null)
                {
                    // The version is spliced into a fixed JSON template, giving
                    // {"data":{"version":"..."}}, the same shape Login sends.
                    error = JSONManager.PrepareDataToSend(Operation.GETVerHost, null, null, null, null, "{\"data\":{\"version\":\"" + version + "\"}}", null);
                }
                else
                {
                    // A null version after a valid login is reported as a Warning rather than a
                    // Login error.
                    GlobalFuntions.WriteError(ErrorCode.Warning.ToString(), "Failed to fetch server version");
                    error = JSONManager.PrepareErrorToSend(Operation.GETVerHost, ErrorCode.Warning, null);
                }
            }
            else
            {
                GlobalFuntions.WriteError(ErrorCode.Login.ToString(), "Not logined to server");
                error = JSONManager.PrepareErrorToSend(Operation.GETVerHost, ErrorCode.Login, null);
            }

            return error;

        }

        /// <summary>
        /// Fetches the cluster information with the current ticket and returns it as a GETLSCluster
        /// data message. When the host returns nothing, only a log line is written and the result
        /// stays null.
        /// </summary>
        string? GetClusterInfo()
        {

            string? error = null;
            GlobalFuntions.WriteLog("Try to get host cluster info ");

            PipeManager.SendOperationStatus(Operation.GETLSCluster, null, null, null, 4);

            if (ticket != null && apiClient != null)
            {

                string? clusters = apiClient.GetClusterInfo(ticket);
                if (clusters != null)
                {
                    // The abort check runs after the host call, so a user abort that arrives
                    // during the fetch discards the data and returns the abort answer instead.
                    error = GlobalFuntions.ControlIfAbortedByUser(Operation.GETLSCluster);
                    if (error == null)
                    {
                        error = JSONManager.PrepareDataToSend(Operation.GETLSCluster, null, null, null, null, clusters, null);
                    }

                }
                else
                {
                    // A null reply is treated as a node without cluster membership, not as a
                    // failure, so no error message is produced.
                    GlobalFuntions.WriteLog("No cluster in this node");
                }


            }
            else
            {

                // Not being logged in is written to the error log.
                GlobalFuntions.WriteError(ErrorCode.Login.ToString(), "Not logined to server");
            }


            return error;


        }
        /// <summary>
        /// Fetches every node with the current ticket and wraps the reply as a GETLSNode data
        /// message; a null reply becomes a Warning and a missing session a Login error.
        /// </summary>
        string? GetNodeList()
        {

            string? error = null;
            GlobalFuntions.WriteLog("Try to get host node list ");


            PipeManager.SendOperationStatus(Operation.GETLSNode, null, null, null, 4);

            if (ticket != null && apiClient != null)
            {
                string? nodes = apiClient.GetAllNodes(ticket);
                if (nodes != null)
                {
                    // As in GetClusterInfo, an abort during the fetch replaces the node list with
                    // the abort answer.
                    error = GlobalFuntions.ControlIfAbortedByUser(Operation.GETLSNode);
                    if (error == null)
                    {
                        error = JSONManager.PrepareDataToSend(Operation.GETLSNode, null, null, null, null, nodes, null);
                    }

                }
                else
                {
                    // A failed fetch here is a Warning, unlike the cluster query, which only logs.
                    GlobalFuntions.WriteError(ErrorCode.Warning.ToString(), "Failed to fetch node list");
                    error = JSONManager.PrepareErrorToSend(Operation.GETLSNode, ErrorCode.Warning, null);
                }


            }
            else
            {

                GlobalFuntions.WriteError(ErrorCode.Login.ToString(), "Not logined to server");
                error = JSONManager.PrepareErrorToSend(Operation.GETLSNode, ErrorCode.Login, null);
            }


            return error;


        }
        /// <summary>
        /// Lists the virtual machines of one node ("node", required) and, when "vm" is given, only
        /// that machine. Each machine is sent straight to the client as its own line, tagged with
        /// the job (GETLSVMDET or GetVM), carrying its list fields, its configuration and its
        /// disks; the return value is only the END marker or an error. With fetchDiskDetails each
        /// disk also gets volume and storage details from the API.
        /// </summary>
        string? GetListVMDet(nsoftware.IPWorks.JSON json, bool fetchDiskDetails = false)
        {

            string? error = null;

            // Per-call cache of storage replies keyed by storage name, so several disks on the
            // same storage cost one GetStorageInfo call. A null reply is cached too, since
            // TryGetValue finds the key, and it is not retried within this call.
            Dictionary<string, string?> storageInfo = new Dictionary<string, string?>();
            // The same method serves both operations; op tags the status, every per-machine line,
            // the END marker and the errors, while the initial list wrapper below always uses
            // GETLSVMDET.
            string op = fetchDiskDetails ? Operation.GetVM : Operation.GETLSVMDET;

            GlobalFuntions.WriteLog("Try to get VMs list for node");

            if (ticket != null && apiClient != null)
            {
                string? node = null;
                string? vmid = null;

                // "node" is required and "vm" optional; without "vm" every machine on the node is
                // sent and an END marker follows.
                if (json.TryXPath("$.node"))
                {
                    node = json.XText;
                }
                if (json.TryXPath("$.vm"))
                {
                    vmid = json.XText;
                }
                if (node != null)
                {
                    // The status is only sent once the node is known, so a request without "node"
                    // reports no progress.
                    PipeManager.SendOperationStatus(op, node, null, null, 5);

                    GlobalFuntions.WriteLog("Try to get VMs list for node " + node);
                    string? vms = apiClient.GetVMList(node, ticket);

                    if (vms != null)
                    {
                        // The raw list reply is wrapped as a data message and parsed back, so each
                        // machine can be read from $.data[i]. A null parse or a missing $.data
                        // falls to the branch that logs "No virtual machines found" and returns
                        // null.
                        var jsonr = JSONManager.ParseJSONFromString(JSONManager.PrepareDataToSend(Operation.GETLSVMDET, node, null, null, null, vms, null));
                        if (jsonr != null && jsonr.TryXPath("$.data"))
                        {
                            // Only an array is walked; a $.data of any other type produces no
                            // lines, no END marker and a null result.
                            if (jsonr.XElementType == nsoftware.IPWorks.JSONXElementTypes.jxtArray)
                            {
                                // The child count is taken once, before the loop moves the cursor
                                // with further XPath calls.
                                for (int i = 0, n = jsonr.XChildren.Count; i < n; i++)
                                {
                                    // The abort check runs before each machine, so an abort stops
                                    // the loop between machines; the lines already sent stay sent,
                                    // and the abort answer becomes the result without an END
                                    // marker.
                                    error = GlobalFuntions.ControlIfAbortedByUser(op);
                                    if (error != null)
                                    {
                                        break;
                                    }
                                    //Get Virtual Machine Config

                                    if (jsonr.TryXPath("$.data[" + i.ToString() + "]") && jsonr.TryXPath("$.data[" + i.ToString() + "].vmid"))
                                    {
                                        // The cursor is now on the vmid field, so XText is the id;
                                        // an entry whose vmid is empty is skipped.
                                        string? idvm = jsonr.XText;
                                        if (idvm != "")
                                        {
                                            // With no "vm" filter every machine passes; with a
                                            // filter only the matching id does, for example vm
                                            // "101" sends only the entry whose vmid text is
                                            // exactly "101".
                                            if (vmid == null || vmid == idvm)
                                            {
                                                GlobalFuntions.WriteLog("Virtual machine found " + idvm);

                                                //TO GET VM CONFIG
                                                string? vmconfig = apiClient.GetVirtualMachineConfig(node, idvm, ticket);
                                                // When the configuration cannot be fetched, nothing
                                                // is sent for this machine and the loop continues.
                                                if (vmconfig != null)
                                                {

                                                    // The cursor was left on .vmid, so it is moved back
                                                    // to the list entry; XChildren must name the entry's
                                                    // fields for the copy below.
                                                    jsonr.TryXPath("$.data[" + i.ToString() + "]");

                                                    var dataJSONToSendVm = JSONManager.InitializeJSON(false);
                                                    dataJSONToSendVm.StartObject();
                                                    dataJSONToSendVm.PutName("data");
                                                    dataJSONToSendVm.StartObject();

                                                    // Every field of the list entry is copied into
                                                    // "data" as a string property, so numbers and
                                                    // strings alike arrive as JSON strings.
                                                    for (int j = 0; j < jsonr.XChildren.Count; j++)
                                                    {
                                                        dataJSONToSendVm.PutProperty(jsonr.XChildren[j].Name, jsonr.XChildren[j].XText, nsoftware.IPWorks.JSONValTypes.jsString);
                                                    }
                                                    // The configuration is parsed separately; if parsing
                                                    // fails, the "config" and "disks" members are both
                                                    // left out and the machine is sent with its list
                                                    // fields only.
                                                    var jsonrc = JSONManager.ParseJSONFromString(vmconfig);

                                                    if (jsonrc != null)
                                                    {
                                                        dataJSONToSendVm.PutName("config");
                                                        dataJSONToSendVm.StartObject();

                                                        // Without $.data the "config" object stays empty and
                                                        // carries no "node"; the disk scan below still runs
                                                        // against the same parsed configuration.
                                                        if (jsonrc.TryXPath("$.data"))
                                                        {

                                                            dataJSONToSendVm.PutProperty("node", node, nsoftware.IPWorks.JSONValTypes.jsString);
                                                            for (int j = 0; j < jsonrc.XChildren.Count; j++)
                                                            {
                                                                dataJSONToSendVm.PutProperty(jsonrc.XChildren[j].Name, jsonrc.XChildren[j].XText, nsoftware.IPWorks.JSONValTypes.jsString);
                                                            }


                                                        }

                                                        dataJSONToSendVm.EndObject();
                                                        GlobalFuntions.WriteLog("Try to get virtual machine disks ");


                                                        // "disks" is filled by scanning fixed configuration
                                                        // keys in this order: tpmstate0, efidisk0,
                                                        // virtio0–15, ide0–2, sata0–29 and scsi0–29. Keys
                                                        // that are absent or empty add nothing.
                                                        dataJSONToSendVm.PutName("disks");
                                                        dataJSONToSendVm.StartArray();


                                                        // One variable is reused for every disk key; each
                                                        // branch assigns it before reading it.
                                                        string? disksInfo = "";

                                                        // Each disk value is written as "storage:volume"
                                                        // followed by comma-separated options.
                                                        if (jsonrc.TryXPath("$.data.tpmstate0"))
                                                        {

                                                            disksInfo = jsonrc.XText;
                                                            if (disksInfo != "")
                                                            {


                                                                // Only the part before the first comma is split on
                                                                // colons. For "st1:vm-9-disk-0,size=4M" this gives
                                                                // ["st1", "vm-9-disk-0"]; a value without a colon,
                                                                // such as "none,media=cdrom", gives one element and
                                                                // is skipped. Unlike GetVolumeStorageDiskInfo, no
                                                                // media option is checked here.
                                                                string[] disks = disksInfo.Split(",")[0].Split(":");
                                                                if (disks.Length > 1)
                                                                {
                                                                    // With details, the disk is added only when both the
                                                                    // volume query and its $.data succeed; otherwise it
                                                                    // is left out of "disks" entirely. Without details,
                                                                    // every disk that has a storage:volume pair is added
                                                                    // with just its type and raw value.
                                                                    if (fetchDiskDetails)
                                                                    {
                                                                        string storage = disks[0];
                                                                        string volume = disks[1];
                                                                        string? detailDisk = apiClient.GetDiskInfo(node, storage, volume, ticket);
                                                                        string? recDetailStorage;
                                                                        // The storage is queried once per name per call;
                                                                        // later disks on the same storage reuse the cached
                                                                        // reply.
                                                                        if (!storageInfo.TryGetValue(storage, out recDetailStorage))
                                                                        {
                                                                            recDetailStorage = apiClient.GetStorageInfo(node, storage, ticket);
                                                                            storageInfo[storage] = recDetailStorage;
                                                                        }


                                                                        // The storage reply is parsed only here, so a
                                                                        // missing volume reply also skips the storage type.
                                                                        if (detailDisk != null)
                                                                        {
                                                                            var jsonDisk = JSONManager.ParseJSONFromString(detailDisk);
                                                                            var jsonDiskStorageInfo = JSONManager.ParseJSONFromString(recDetailStorage);

                                                                            if (jsonDisk != null && jsonDisk.TryXPath("$.data"))
                                                                            {
                                                                                dataJSONToSendVm.StartObject();

                                                                                // StorageType is added only when the storage reply
                                                                                // parses and has $.data.type; the disk entry is
                                                                                // written either way.
                                                                                if (jsonDiskStorageInfo != null && jsonDiskStorageInfo.TryXPath("$.data.type"))
                                                                                {
                                                                                    dataJSONToSendVm.PutProperty("StorageType", jsonDiskStorageInfo.XText, nsoftware.IPWorks.JSONValTypes.jsString);
                                                                                }


                                                                                // Each detailed entry carries disktype, the raw
                                                                                // configuration value as "info", and then every
                                                                                // field of the volume reply copied as a string.
                                                                                dataJSONToSendVm.PutProperty("disktype", "TMPSTATE", nsoftware.IPWorks.JSONValTypes.jsString);
                                                                                dataJSONToSendVm.PutProperty("info", disksInfo, nsoftware.IPWorks.JSONValTypes.jsString);
                                                                                for (int j = 0; j < jsonDisk.XChildren.Count; j++)
                                                                                {
                                                                                    dataJSONToSendVm.PutProperty(jsonDisk.XChildren[j].Name, jsonDisk.XChildren[j].XText, nsoftware.IPWorks.JSONValTypes.jsString);
                                                                                }

                                                                                dataJSONToSendVm.EndObject();
                                                                            }
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // The summary form used by GETLSVMDET: only disktype
                                                                        // and the raw configuration value.
                                                                        dataJSONToSendVm.StartObject();


                                                                        dataJSONToSendVm.PutProperty("disktype", "TMPSTATE", nsoftware.IPWorks.JSONValTypes.jsString);
                                                                        dataJSONToSendVm.PutProperty("info", disksInfo, nsoftware.IPWorks.JSONValTypes.jsString);


                                                                        dataJSONToSendVm.EndObject();
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        // Handled exactly like tpmstate0, with disktype
                                                        // EFIDISK.
                                                        if (jsonrc.TryXPath("$.data.efidisk0"))
                                                        {

                                                            disksInfo = jsonrc.XText;
                                                            if (disksInfo != "")
                                                            {

                                                                string[] disks = disksInfo.Split(",")[0].Split(":");
                                                                if (disks.Length > 1)
                                                                {

                                                                    if (fetchDiskDetails)
                                                                    {
                                                                        string storage = disks[0];
                                                                        string volume = disks[1];
                                                                        string? detailDisk = apiClient.GetDiskInfo(node, storage, volume, ticket);
                                                                        string? recDetailStorage;
                                                                        if (!storageInfo.TryGetValue(storage, out recDetailStorage))
                                                                        {
                                                                            recDetailStorage = apiClient.GetStorageInfo(node, storage, ticket);
                                                                            storageInfo[storage] = recDetailStorage;
                                                                        }

                                                                        if (detailDisk != null)
                                                                        {
                                                                            var jsonDisk = JSONManager.ParseJSONFromString(detailDisk);
                                                                            var jsonDiskStorageInfo = JSONManager.ParseJSONFromString(recDetailStorage);

                                                                            if (jsonDisk != null && jsonDisk.TryXPath("$.data"))
                                                                            {
                                                                                dataJSONToSendVm.StartObject();

                                                                                if (jsonDiskStorageInfo != null && jsonDiskStorageInfo.TryXPath("$.data.type"))
                                                                                {
                                                                                    dataJSONToSendVm.PutProperty("StorageType", jsonDiskStorageInfo.XText, nsoftware.IPWorks.JSONValTypes.jsString);
                                                                                }




                                                                                dataJSONToSendVm.PutProperty("disktype", "EFIDISK", nsoftware.IPWorks.JSONValTypes.jsString);
                                                                                dataJSONToSendVm.PutProperty("info", disksInfo, nsoftware.IPWorks.JSONValTypes.jsString);
                                                                                for (int j = 0; j < jsonDisk.XChildren.Count; j++)
                                                                                {
                                                                                    dataJSONToSendVm.PutProperty(jsonDisk.XChildren[j].Name, jsonDisk.XChildren[j].XText, nsoftware.IPWorks.JSONValTypes.jsString);
                                                                                }

                                                                                dataJSONToSendVm.EndObject();
                                                                            }
                                                                        }
                                                                    }
                                                                    else
                                                                    {


                                                                        dataJSONToSendVm.StartObject();


                                                                        dataJSONToSendVm.PutProperty("disktype", "EFIDISK", nsoftware.IPWorks.JSONValTypes.jsString);
                                                                        dataJSONToSendVm.PutProperty("info", disksInfo, nsoftware.IPWorks.JSONValTypes.jsString);


                                                                        dataJSONToSendVm.EndObject();
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        // Keys virtio0 through virtio15 are probed; an index
                                                        // that is absent is simply skipped, so gaps are
                                                        // allowed.
                                                        for (int j = 0; j < 16; j++)
                                                        {
                                                            if (jsonrc.TryXPath("$.data.virtio" + j.ToString()))
                                                            {

                                                                disksInfo = jsonrc.XText;
                                                                if (disksInfo != "")
                                                                {

                                                                    string[] disks = disksInfo.Split(",")[0].Split(":");
                                                                    if (disks.Length > 1)
                                                                    {

                                                                        if (fetchDiskDetails)
                                                                        {
                                                                            string storage = disks[0];
                                                                            string volume = disks[1];
                                                                            string? detailDisk = apiClient.GetDiskInfo(node, storage, volume, ticket);
                                                                            string? recDetailStorage;
                                                                            if (!storageInfo.TryGetValue(storage, out recDetailStorage))
                                                                            {
                                                                                recDetailStorage = apiClient.GetStorageInfo(node, storage, ticket);
                                                                                storageInfo[storage] = recDetailStorage;
                                                                            }
                                                                            if (detailDisk != null)
                                                                            {
                                                                                var jsonDisk = JSONManager.ParseJSONFromString(detailDisk);
                                                                                var jsonDiskStorageInfo = JSONManager.ParseJSONFromString(recDetailStorage);

                                                                                if (jsonDisk != null && jsonDisk.TryXPath("$.data"))
                                                                                {
                                                                                    dataJSONToSendVm.StartObject();


                                                                                    if (jsonDiskStorageInfo != null && jsonDiskStorageInfo.TryXPath("$.data.type"))
                                                                                    {
                                                                                        dataJSONToSendVm.PutProperty("StorageType", jsonDiskStorageInfo.XText, nsoftware.IPWorks.JSONValTypes.jsString);
                                                                                    }





                                                                                    dataJSONToSendVm.PutProperty("disktype", "VIRTIO", nsoftware.IPWorks.JSONValTypes.jsString);
                                                                                    dataJSONToSendVm.PutProperty("info", disksInfo, nsoftware.IPWorks.JSONValTypes.jsString);
                                                                                    for (int k = 0; k < jsonDisk.XChildren.Count; k++)
                                                                                    {
                                                                                        dataJSONToSendVm.PutProperty(jsonDisk.XChildren[k].Name, jsonDisk.XChildren[k].XText, nsoftware.IPWorks.JSONValTypes.jsString);
                                                                                    }

                                                                                    dataJSONToSendVm.EndObject();
                                                                                }
                                                                            }
                                                                        }
                                                                        else
                                                                        {

                                                                            dataJSONToSendVm.StartObject();

                                                                            dataJSONToSendVm.PutProperty("disktype", "VIRTIO", nsoftware.IPWorks.JSONValTypes.jsString);
                                                                            dataJSONToSendVm.PutProperty("info", disksInfo, nsoftware.IPWorks.JSONValTypes.jsString);


                                                                            dataJSONToSendVm.EndObject();
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        // Only ide0 through ide2 are probed.
                                                        for (int j = 0; j < 3; j++)
                                                        {
                                                            if (jsonrc.TryXPath("$.data.ide" + j.ToString()))
                                                            {

                                                                disksInfo = jsonrc.XText;
                                                                if (disksInfo != "")
                                                                {

                                                                    string[] disks = disksInfo.Split(",")[0].Split(":");
                                                                    if (disks.Length > 1)
                                                                    {
                                                                        if (fetchDiskDetails)
                                                                        {
                                                                            string storage = disks[0];
                                                                            string volume = disks[1];
                                                                            string? detailDisk = apiClient.GetDiskInfo(node, storage, volume, ticket);
                                                                            string? recDetailStorage;
                                                                            if (!storageInfo.TryGetValue(storage, out recDetailStorage))
                                                                            {
                                                                                recDetailStorage = apiClient.GetStorageInfo(node, storage, ticket);
                                                                                storageInfo[storage] = recDetailStorage;
                                                                            }

                                                                            if (detailDisk != null)
                                                                            {
                                                                                var jsonDisk = JSONManager.ParseJSONFromString(detailDisk);
                                                                                var jsonDiskStorageInfo = JSONManager.ParseJSONFromString(recDetailStorage);

                                                                                if (jsonDisk != null && jsonDisk.TryXPath("$.data"))
                                                                                {
                                                                                    dataJSONToSendVm.StartObject();


                                                                                    if (jsonDiskStorageInfo != null && jsonDiskStorageInfo.TryXPath("$.data.type"))
                                                                                    {
                                                                                        dataJSONToSendVm.PutProperty("StorageType", jsonDiskStorageInfo.XText, nsoftware.IPWorks.JSONValTypes.jsString);
                                                                                    }

                                                                                    dataJSONToSendVm.PutProperty("disktype", "IDE", nsoftware.IPWorks.JSONValTypes.jsString);
                                                                                    dataJSONToSendVm.PutProperty("info", disksInfo, nsoftware.IPWorks.JSONValTypes.jsString);
                                                                                    for (int k = 0; k < jsonDisk.XChildren.Count; k++)
                                                                                    {
                                                                                        dataJSONToSendVm.PutProperty(jsonDisk.XChildren[k].Name, jsonDisk.XChildren[k].XText, nsoftware.IPWorks.JSONValTypes.jsString);
                                                                                    }

                                                                                    dataJSONToSendVm.EndObject();
                                                                                }
                                                                            }
                                                                        }
                                                                        else
                                                                        {

                                                                            dataJSONToSendVm.StartObject();

                                                                            dataJSONToSendVm.PutProperty("disktype", "IDE", nsoftware.IPWorks.JSONValTypes.jsString);
                                                                            dataJSONToSendVm.PutProperty("info", disksInfo, nsoftware.IPWorks.JSONValTypes.jsString);


                                                                            dataJSONToSendVm.EndObject();
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        // sata0 through sata29 are probed; the >= 2 test
                                                        // here is the same condition as the > 1 used above.
                                                        for (int j = 0; j < 30; j++)
                                                        {
                                                            if (jsonrc.TryXPath("$.data.sata" + j.ToString()))
                                                            {
                                                                disksInfo = jsonrc.XText;
                                                                if (disksInfo != "")
                                                                {

                                                                    string[] disks = disksInfo.Split(",")[0].Split(":");
                                                                    if (disks.Length >= 2)
                                                                    {
                                                                        if (fetchDiskDetails)
                                                                        {
                                                                            string storage = disks[0];
                                                                            string volume = disks[1];
                                                                            string? detailDisk = apiClient.GetDiskInfo(node, storage, volume, ticket);
                                                                            string? recDetailStorage;
                                                                            if (!storageInfo.TryGetValue(storage, out recDetailStorage))
                                                                            {
                                                                                recDetailStorage = apiClient.GetStorageInfo(node, storage, ticket);
                                                                                storageInfo[storage] = recDetailStorage;
                                                                            }

                                                                            if (detailDisk != null)
                                                                            {
                                                                                var jsonDisk = JSONManager.ParseJSONFromString(detailDisk);
                                                                                var jsonDiskStorageInfo = JSONManager.ParseJSONFromString(recDetailStorage);
                                                                                if (jsonDisk != null && jsonDisk.TryXPath("$.data"))
                                                                                {
                                                                                    dataJSONToSendVm.StartObject();


                                                                                    if (jsonDiskStorageInfo != null && jsonDiskStorageInfo.TryXPath("$.data.type"))
                                                                                    {
                                                                                        dataJSONToSendVm.PutProperty("StorageType", jsonDiskStorageInfo.XText, nsoftware.IPWorks.JSONValTypes.jsString);
                                                                                    }
                                                                                    dataJSONToSendVm.PutProperty("disktype", "SATA", nsoftware.IPWorks.JSONValTypes.jsString);
                                                                                    dataJSONToSendVm.PutProperty("info", disksInfo, nsoftware.IPWorks.JSONValTypes.jsString);
                                                                                    for (int k = 0; k < jsonDisk.XChildren.Count; k++)
                                                                                    {
                                                                                        dataJSONToSendVm.PutProperty(jsonDisk.XChildren[k].Name, jsonDisk.XChildren[k].XText, nsoftware.IPWorks.JSONValTypes.jsString);
                                                                                    }

                                                                                    dataJSONToSendVm.EndObject();
                                                                                }
                                                                            }
                                                                        }
                                                                        else
                                                                        {

                                                                            dataJSONToSendVm.StartObject();

                                                                            dataJSONToSendVm.PutProperty("disktype", "SATA", nsoftware.IPWorks.JSONValTypes.jsString);
                                                                            dataJSONToSendVm.PutProperty("info", disksInfo, nsoftware.IPWorks.JSONValTypes.jsString);


                                                                            dataJSONToSendVm.EndObject();
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        // scsi0 through scsi29 are probed with the same
                                                        // parsing and detail rules as the other disk types.
                                                        for (int j = 0; j < 30; j++)
                                                        {
                                                            if (jsonrc.TryXPath("$.data.scsi" + j.ToString()))
                                                            {
                                                                disksInfo = jsonrc.XText;
                                                                if (disksInfo != "")
                                                                {

                                                                    string[] disks = disksInfo.Split(",")[0].Split(":");
                                                                    if (disks.Length >= 2)
                                                                    {

                                                                        if (fetchDiskDetails)
                                                                        {
                                                                            string storage = disks[0];
                                                                            string volume = disks[1];
                                                                            string? detailDisk = apiClient.GetDiskInfo(node, storage, volume, ticket);
                                                                            string? recDetailStorage;
                                                                            if (!storageInfo.TryGetValue(storage, out recDetailStorage))
                                                                            {
                                                                                recDetailStorage = apiClient.GetStorageInfo(node, storage, ticket);
                                                                                storageInfo[storage] = recDetailStorage;
                                                                            }

                                                                            if (detailDisk != null)
                                                                            {
                                                                                var jsonDisk = JSONManager.ParseJSONFromString(detailDisk);
                                                                                var jsonDiskStorageInfo = JSONManager.ParseJSONFromString(recDetailStorage);
                                                                                if (jsonDisk != null && jsonDisk.TryXPath("$.data"))
                                                                                {
                                                                                    dataJSONToSendVm.StartObject();

                                                                                    if (jsonDiskStorageInfo != null && jsonDiskStorageInfo.TryXPath("$.data.type"))
                                                                                    {
                                                                                        dataJSONToSendVm.PutProperty("StorageType", jsonDiskStorageInfo.XText, nsoftware.IPWorks.JSONValTypes.jsString);
                                                                                    }

                                                                                    dataJSONToSendVm.PutProperty("disktype", "SCSI", nsoftware.IPWorks.JSONValTypes.jsString);
                                                                                    dataJSONToSendVm.PutProperty("info", disksInfo, nsoftware.IPWorks.JSONValTypes.jsString);
                                                                                    for (int k = 0; k < jsonDisk.XChildren.Count; k++)
                                                                                    {
                                                                                        dataJSONToSendVm.PutProperty(jsonDisk.XChildren[k].Name, jsonDisk.XChildren[k].XText, nsoftware.IPWorks.JSONValTypes.jsString);
                                                                                    }

                                                                                    dataJSONToSendVm.EndObject();
                                                                                }
                                                                            }
                                                                        }
                                                                        else
                                                                        {

                                                                            dataJSONToSendVm.StartObject();

                                                                            dataJSONToSendVm.PutProperty("disktype", "SCSI", nsoftware.IPWorks.JSONValTypes.jsString);
                                                                            dataJSONToSendVm.PutProperty("info", disksInfo, nsoftware.IPWorks.JSONValTypes.jsString);


                                                                            dataJSONToSendVm.EndObject();
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }


                                                        // Closes the "disks" array; it and "config" exist
                                                        // only when the configuration was parsed.
                                                        dataJSONToSendVm.EndArray();

                                                    }
                                                    // Closes the "data" object and then the root object,
                                                    // which completes
                                                    // {"data":{...,"config":{...},"disks":[...]}}.
                                                    dataJSONToSendVm.EndObject();
                                                    dataJSONToSendVm.EndObject();
                                                    dataJSONToSendVm.Flush();
                                                    string? dataJsonToSend = null;
                                                    // The writer's output is checked for empty text
                                                    // before it is sent.
                                                    if (dataJSONToSendVm.OutputData != "")
                                                    {
                                                        dataJsonToSend = dataJSONToSendVm.OutputData;
                                                    }
                                                    if (dataJsonToSend != null)
                                                    {
                                                        // Each machine goes straight to the client as its
                                                        // own line, tagged with op, node and vmid, instead
                                                        // of being collected into the return value.
                                                        PipeManager.SendLineToClient(JSONManager.PrepareDataToSend(op, node, idvm, null, null, dataJsonToSend, null));
                                                    }


                                                }

                                            }
                                        }
                                    }
                                }
                                // The END marker is only sent for a full listing that was not
                                // aborted; a single-machine request returns null after at most one
                                // line, and that happens whether or not the id was found.
                                if (error == null && vmid == null)
                                {
                                    var dataJSONToSendVm = JSONManager.InitializeJSON(false);
                                    dataJSONToSendVm.StartObject();
                                    dataJSONToSendVm.PutName("data");
                                    dataJSONToSendVm.StartObject();
                                    dataJSONToSendVm.PutProperty("END", "1", nsoftware.IPWorks.JSONValTypes.jsString);
                                    dataJSONToSendVm.EndObject();
                                    dataJSONToSendVm.EndObject();
                                    dataJSONToSendVm.Flush();
                                    error = JSONManager.PrepareDataToSend(op, node, null, null, null, dataJSONToSendVm.OutputData, null);
                                }
                            }
                        }
                        else
                        {
                            // A list reply without $.data is not an error: the result is null and
                            // nothing more is sent.
                            GlobalFuntions.WriteLog("No virtual machines found for node " + node);
                            error = null;
                        }
                    }
                    else
                    {


                        // A null reply from GetVMList is reported as a Warning tagged with op.
                        GlobalFuntions.WriteError(ErrorCode.Warning.ToString(), "Failed to fetch VM list for node " + node);
                        error = JSONManager.PrepareErrorToSend(op, ErrorCode.Warning, null);
                    }


                }
                else
                {

                    // A missing "node" is the only parameter error here; "vm" is optional.
                    error = JSONManager.PrepareErrorToSend(op, ErrorCode.Warning, null);
                    GlobalFuntions.WriteError(ErrorCode.Warning.ToString(), "Missing parameters");
                }
            }
            else
            {
                GlobalFuntions.WriteError(ErrorCode.Login.ToString(), "Not logined to server");
                error = JSONManager.PrepareErrorToSend(op, ErrorCode.Login, null);
            }

            return error;

        }
        /// <summary>
        /// Reads path, vmid, node, type, max_copies, makesnapshot and the disk list from the
        /// request, checks for an abort, and then runs a BackupManager with the session's client,
        /// ticket, SSH client and stored credentials. The backup's own result text becomes the
        /// reply, and the session ticket is taken back from the manager afterwards.
        /// </summary>
        string? BackupVm(nsoftware.IPWorks.JSON json)
        {
            GlobalFuntions.WriteLog("Preliminary operations for backup vm");
            string? error = null;
            // Backup also needs the SSH client, which exists only after a successful login.
            if (ticket != null && apiClient != null && sshClient != null)
            {

                string? backupPath = null;
                string? vmid = null;
                string? node = null;
                string backupType = "";
                // -1 marks max_copies as not given; the check below accepts 0 and any larger
                // value.
                int maxBackupCopies = -1;
                bool makeSnapshotBackup = false;
                string[]? disksBackup = null;
                if (json.TryXPath("$.path"))
                {
                    backupPath = json.XText;
                }
                if (json.TryXPath("$.vmid"))
                {
                    vmid = json.XText;
                }
                if (json.TryXPath("$.node"))
                {
                    node = json.XText;
                }
                if (json.TryXPath("$.type"))
                {
                    backupType = json.XText;
                }
                if (json.TryXPath("$.max_copies"))
                {
                    // The value is parsed as a decimal int with int.Parse, and any value that
                    // parses, negatives included, is stored.
                    maxBackupCopies = int.Parse(json.XText);
                }

                if (json.TryXPath("$.makesnapshot"))
                {
                    // Only the exact text "1" enables the snapshot option.
                    makeSnapshotBackup = json.XText == "1";
                }
                if (json.TryXPath("$.disks"))
                {
                    // The array is sized by the child count of "disks"; an entry without an "info"
                    // field leaves a null in its slot, so the array length always equals the
                    // number of request entries.
                    var maxIndexDisk = json.XChildren.Count;
                    disksBackup = new string[maxIndexDisk];
                    for (var i = 0; i < maxIndexDisk; i++)
                    {
                        // Each lookup moves the cursor into the array, which is why the path is
                        // always given in full from the root.
                        if (json.TryXPath("$.disks[" + i.ToString() + "].info"))
                        {
                            disksBackup[i] = json.XText;
                        }
                    }
                }

                // An abort is checked before the parameters are validated, so an aborted request
                // answers with the abort result even when its parameters are incomplete.
                error = GlobalFuntions.ControlIfAbortedByUser(Operation.BKVM);
                if (error == null)
                {
                    // Required: path, vmid, node, a non-empty type and max_copies >= 0. For
                    // example, max_copies "0" passes while an absent max_copies keeps -1 and
                    // fails.
                    if (backupPath != null && vmid != null && node != null && backupType != "" && maxBackupCopies > -1)
                    {
                        PipeManager.SendOperationStatus(Operation.BKVM, node, vmid, null, 6);
                        GlobalFuntions.WriteLog("Try to backup " + node + "/" + vmid + " [" + backupType + "/" + maxBackupCopies + "]");

                        // The manager receives the full session: API client, ticket, SSH client,
                        // the impersonation and network credentials and the API username and
                        // password stored by Login.
                        var backupManager = new BackupManager(backupType, maxBackupCopies, apiClient, ticket, sshClient, node, vmid, disksBackup, backupPath, makeSnapshotBackup, ImperonationUsername, ImperonationPassword, NetWorkUsername, NetWorkPassword, _apiUsername, _apiPassword);

                        error = backupManager.DoBackup();

                        // The manager's final ticket replaces the session ticket, so later
                        // operations use whatever ticket the backup ended with.
                        ticket = backupManager.CurrentTicket;


                    }
                    else
                    {
                        GlobalFuntions.WriteError(ErrorCode.Warning.ToString(), "Missing backup parameters");
                        error = JSONManager.PrepareErrorToSend(Operation.BKVM, ErrorCode.Warning, null);
                    }
                }
            }
            else
            {
                GlobalFuntions.WriteError(ErrorCode.Login.ToString(), "Not logined to server");
                error = JSONManager.PrepareErrorToSend(Operation.GETLSVM, ErrorCode.Login, null);
            }

            return error;
        }
        /// <summary>
        /// Returns the storage list of the node named in the request as a GetLSNOST data message,
        /// and a Warning when "node" is missing. When there is no session, or the host returns
        /// nothing, the result stays null and no error message is built.
        /// </summary>
        string? GetNodeStorage(nsoftware.IPWorks.JSON json)
        {
            GlobalFuntions.WriteLog("Get node storage ");
            string? error = null;
            if (ticket != null && apiClient != null)
            {
                string? node = null;
                if (json.TryXPath("$.node"))
                {
                    node = json.XText;
                }
                if (node != null)
                {



                    string? nodeStorage = apiClient.GetNodeStorage(ticket, node);
                    if (nodeStorage != null)
                    {

                        error = JSONManager.PrepareDataToSend(Operation.GetLSNOST, node, null, null, null, nodeStorage, null);
                        // In debug mode the outgoing message is also echoed to the console.
                        if (GlobalVars.Debug && error != null)
                        {
                            System.Console.WriteLine("GetNodeStorage send: " + error);
                        }



                    }

                }
                else
                {
                    GlobalFuntions.WriteError(ErrorCode.Warning.ToString(), "Missing parameters");
                    error = JSONManager.PrepareErrorToSend(Operation.GetLSNOST, ErrorCode.Warning, null);
                }
            }

            return error;
        }
        /// <summary>
        /// Reads node, vmname, backuppath, backuptype and the disk array from the request and runs
        /// a RestoreManager with the session's client, ticket and SSH client plus the impersonation
        /// and network credentials. The manager's result is returned as the reply.
        /// </summary>
        string? RestoreVM(nsoftware.IPWorks.JSON json)
        {
            string? error = null;
            if (ticket != null && apiClient != null && sshClient != null)
            {

                string? backupPath = null;
                string? vmName = null;
                string? nodeName = null;
                string? backupType = null;

                List<VirtualMachieDisk> vmDisks = new List<VirtualMachieDisk>();
                GlobalFuntions.WriteLog("Preliminary operations for restore vm");
                if (json.TryXPath("$.node"))
                {
                    nodeName = json.XText;
                }
                if (json.TryXPath("$.vmname"))
                {
                    vmName = json.XText;
                }
                if (json.TryXPath("$.backuppath"))
                {
                    backupPath = json.XText;
                }
                if (json.TryXPath("$.backuptype"))
                {
                    backupType = json.XText;
                }
                if (json.TryXPath("$.disks"))
                {
                    // Disks are read only when "disks" is an array; any other type leaves the list
                    // empty and the restore still runs.
                    if (json.XElementType == nsoftware.IPWorks.JSONXElementTypes.jxtArray)
                    {
                        var maxIndexDisk = json.XChildren.Count;


                        for (var i = 0; i < maxIndexDisk; i++)
                        {
                            VirtualMachieDisk vmDisk = new VirtualMachieDisk();
                            // Each disk object fills itself from the request entry at index i.
                            vmDisk.FromBackupToRestore(json, i);
                            // Entries whose name comes out empty are dropped, so the list may be
                            // shorter than the request array.
                            if (vmDisk.name != "")
                            {
                                vmDisks.Add(vmDisk);
                            }
                        }


                    }

                }
                // vmname is not required; a missing one is passed to RestoreManager as null and
                // appears empty in the log line.
                if (backupPath != null && nodeName != null && backupType != null)
                {

                    GlobalFuntions.WriteLog("Start virtual machine restore " + vmName + " to " + nodeName + " node");
                    // Unlike BackupManager, the restore receives no API username or password.
                    RestoreManager restore = new RestoreManager(apiClient, ticket, sshClient, nodeName, vmName, vmDisks, backupType, backupPath, ImperonationUsername, ImperonationPassword, NetWorkUsername, NetWorkPassword);
                    error = restore.DoRestore();


                }
                else
                {
                    GlobalFuntions.WriteError(ErrorCode.Warning.ToString(), "Missing restore parameters");
                    error = JSONManager.PrepareErrorToSend(Operation.REVM, ErrorCode.Warning, null);
                }

            }
            else
            {
                // A missing session is reported here with the Warning code, not the Login code.
                GlobalFuntions.WriteError(ErrorCode.Warning.ToString(), "Not logined to server");
                error = JSONManager.PrepareErrorToSend(Operation.REVM, ErrorCode.Warning, null);
            }

            return error;
        }


        /// <summary>
        /// Returns the "filelog" text of the request, or null when the key is absent.
        /// </summary>
        string? GetLogPath(nsoftware.IPWorks.JSON json)
        {
            string? operation = null;
            if (json.TryXPath("$.filelog"))
            {
                operation = json.XText;
            }
            return operation;
        }
        /// <summary>
        /// Returns the "op" text, or null when absent; DoOperation turns null into an Operation
        /// error.
        /// </summary>
        string? GetOperation(nsoftware.IPWorks.JSON json)
        {
            string? operation = null;
            if (json.TryXPath("$.op"))
            {
                operation = json.XText;
            }
            return operation;
        }

        /// <summary>
        /// Debug is on only for the exact text "1"; any other value or an absent key gives false.
        /// </summary>
        bool GetDebug(nsoftware.IPWorks.JSON json)
        {
            bool res = false;
            if (json.TryXPath("$.debug"))
            {
                res = json.XText == "1";
            }
            return res;

        }



        /// <summary>
        /// Splits one disk configuration value into storage and volume and decides whether it
        /// counts as a disk. Only the part before the first comma is split on colons; the later
        /// comma parts are read as key=value options. For "st1:vol-a,size=8G" the result is storage
        /// "st1", volume "vol-a", isDisk true; for "st1:iso-x,media=cdrom" the same storage and
        /// volume come out but isDisk is false. All three outputs are reset first, so stale values
        /// from an earlier call never survive.
        /// </summary>
        public static void GetVolumeStorageDiskInfo(string conf, ref string? storage, ref string? volume, ref bool isDisk)
        {

            isDisk = false;
            storage = null;
            volume = null;
            string[] conf1 = conf.Split(",");

            string[] conf2 = conf1[0].Split(":");
            if (conf2.Length > 1)
            {

                storage = conf2[0];
                volume = conf2[1];
            }
            // A value without a colon leaves storage null, and ":vol" gives an empty storage; both
            // yield isDisk false.
            isDisk = storage != "" && storage != null;


            // Option parts start at index 1; an option without "=" is ignored, and only
            // media=cdrom changes the result.
            for (int i = 1; i < conf1.Length; i++)
            {
                var conf3 = conf1[i].Split("=");
                if (conf3.Length > 1)
                {

                    if (conf3[0] == "media" && conf3[1] == "cdrom")
                    {
                        isDisk = false;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a disk list for one machine from its configuration, probing the same keys in the
        /// same order as GetListVMDet. For each value that GetVolumeStorageDiskInfo accepts as a
        /// disk, the volume details are fetched and, when present, a VirtualMachieDisk is filled
        /// from them and tagged with its type, key name, raw value and storage type. An empty list
        /// is returned when the client is missing, the configuration cannot be fetched or it does
        /// not parse.
        /// </summary>
        public static List<VirtualMachieDisk> GetVMDisks(string node, string vmid, APIClient? apiClient, ApiTicket? ticket)
        {

            List<VirtualMachieDisk> listDisks = new List<VirtualMachieDisk>();
            // node and vmid are declared non-nullable but are still tested here, so a null
            // argument gives an empty list instead of a call.
            if (apiClient != null && node != null && vmid != null)
            {

                string? vmconfig = apiClient.GetVirtualMachineConfig(node, vmid, ticket);
                string disksinfo = "";
                // These are shared across all disk keys; GetVolumeStorageDiskInfo resets them on
                // every call, so no value leaks from one key to the next.
                string? vstorage = null;
                string? vvolume = null;
                bool isDisk = false;
                if (vmconfig != null)
                {
                    var jsonrc = JSONManager.ParseJSONFromString(vmconfig);

                    if (jsonrc != null)
                    {
                        if (jsonrc.TryXPath("$.data.tpmstate0"))
                        {

                            disksinfo = jsonrc.XText;
                            if (disksinfo != "")
                            {


                                // CD-ROM entries and values without a storage are rejected here,
                                // so they never reach the API.
                                GetVolumeStorageDiskInfo(disksinfo, ref vstorage, ref vvolume, ref isDisk);
                                if (isDisk && vstorage != null && vvolume != null)
                                {
                                    string? detailDisk = apiClient.GetDiskInfo(node, vstorage, vvolume, ticket);
                                    if (detailDisk != null)
                                    {
                                        // There is no storage cache here: every disk issues its
                                        // own storage query, even when several disks share a
                                        // storage.
                                        var jsonDiskStorageInfo = JSONManager.ParseJSONFromString(apiClient.GetStorageInfo(node, vstorage, ticket));

                                        VirtualMachieDisk vmdisk = new VirtualMachieDisk();

                                        // FromJson fills the disk from the volume reply first; the
                                        // type, key name and raw value set after it take
                                        // precedence over anything it set in those fields.
                                        vmdisk.FromJson(detailDisk);
                                        vmdisk.DType = "TMPSTATE";
                                        vmdisk.name = "tpmstate0";
                                        vmdisk.config = disksinfo;

                                        if (jsonDiskStorageInfo != null && jsonDiskStorageInfo.TryXPath("$.data.type"))
                                        {
                                            vmdisk.StorageType = jsonDiskStorageInfo.XText;
                                        }
                                        listDisks.Add(vmdisk);
                                    }


                                }
                            }
                        }
                        if (jsonrc.TryXPath("$.data.efidisk0"))
                        {

                            disksinfo = jsonrc.XText;
                            if (disksinfo != "")
                            {
                                GetVolumeStorageDiskInfo(disksinfo, ref vstorage, ref vvolume, ref isDisk);
                                if (isDisk && vstorage != null && vvolume != null)
                                {
                                    string? detailDisk = apiClient.GetDiskInfo(node, vstorage, vvolume, ticket);
                                    if (detailDisk != null)
                                    {
                                        var jsonDiskStorageInfo = JSONManager.ParseJSONFromString(apiClient.GetStorageInfo(node, vstorage, ticket));
                                        VirtualMachieDisk vmdisk = new VirtualMachieDisk();
                                        vmdisk.FromJson(detailDisk);
                                        vmdisk.DType = "EFIDISK";
                                        vmdisk.name = "efidisk0";
                                        vmdisk.config = disksinfo;
                                        if (jsonDiskStorageInfo != null && jsonDiskStorageInfo.TryXPath("$.data.type"))
                                        {
                                            vmdisk.StorageType = jsonDiskStorageInfo.XText;
                                        }
                                        listDisks.Add(vmdisk);
                                    }
                                }
                            }
                        }
                        // virtio0 to virtio15, ide0 to ide2, sata0 to sata29 and scsi0 to scsi29
                        // are probed, matching the ranges in GetListVMDet.
                        for (int j = 0; j < 16; j++)
                        {
                            if (jsonrc.TryXPath("$.data.virtio" + j.ToString()))
                            {

                                disksinfo = jsonrc.XText;
                                if (disksinfo != "")
                                {
                                    GetVolumeStorageDiskInfo(disksinfo, ref vstorage, ref vvolume, ref isDisk);

                                    if (isDisk && vstorage != null && vvolume != null)
                                    {
                                        string? detailDisk = apiClient.GetDiskInfo(node, vstorage, vvolume, ticket);
                                        if (detailDisk != null)
                                        {
                                            var jsonDiskStorageInfo = JSONManager.ParseJSONFromString(apiClient.GetStorageInfo(node, vstorage, ticket));

                                            VirtualMachieDisk vmdisk = new VirtualMachieDisk();
                                            vmdisk.FromJson(detailDisk);
                                            vmdisk.DType = "VIRTIO";
                                            vmdisk.name = "virtio" + j.ToString();
                                            vmdisk.config = disksinfo;
                                            if (jsonDiskStorageInfo != null && jsonDiskStorageInfo.TryXPath("$.data.type"))
                                            {
                                                vmdisk.StorageType = jsonDiskStorageInfo.XText;
                                            }
                                            listDisks.Add(vmdisk);
                                        }

                                    }
                                }
                            }
                        }
                        for (int j = 0; j < 3; j++)
                        {
                            if (jsonrc.TryXPath("$.data.ide" + j.ToString()))
                            {

                                disksinfo = jsonrc.XText;
                                if (disksinfo != "")
                                {
                                    GetVolumeStorageDiskInfo(disksinfo, ref vstorage, ref vvolume, ref isDisk);

                                    if (isDisk && vstorage != null && vvolume != null)
                                    {
                                        string? detailDisk = apiClient.GetDiskInfo(node, vstorage, vvolume, ticket);
                                        if (detailDisk != null)
                                        {
                                            var jsonDiskStorageInfo = JSONManager.ParseJSONFromString(apiClient.GetStorageInfo(node, vstorage, ticket));
                                            VirtualMachieDisk vmdisk = new VirtualMachieDisk();
                                            vmdisk.FromJson(detailDisk);
                                            vmdisk.DType = "IDE";
                                            vmdisk.name = "ide" + j.ToString();
                                            vmdisk.config = disksinfo;
                                            if (jsonDiskStorageInfo != null && jsonDiskStorageInfo.TryXPath("$.data.type"))
                                            {
                                                vmdisk.StorageType = jsonDiskStorageInfo.XText;
                                            }
                                            listDisks.Add(vmdisk);
                                        }
                                    }
                                }
                            }
                        }
                        for (int j = 0; j < 30; j++)
                        {
                            if (jsonrc.TryXPath("$.data.sata" + j.ToString()))
                            {
                                disksinfo = jsonrc.XText;
                                if (disksinfo != "")
                                {
                                    GetVolumeStorageDiskInfo(disksinfo, ref vstorage, ref vvolume, ref isDisk);
                                    if (isDisk && vstorage != null && vvolume != null)
                                    {
                                        string? detailDisk = apiClient.GetDiskInfo(node, vstorage, vvolume, ticket);
                                        if (detailDisk != null)
                                        {
                                            var jsonDiskStorageInfo = JSONManager.ParseJSONFromString(apiClient.GetStorageInfo(node, vstorage, ticket));

                                            VirtualMachieDisk vmdisk = new VirtualMachieDisk();
                                            vmdisk.FromJson(detailDisk);
                                            vmdisk.DType = "SATA";
                                            vmdisk.name = "sata" + j.ToString();
                                            vmdisk.config = disksinfo;
                                            if (jsonDiskStorageInfo != null && jsonDiskStorageInfo.TryXPath("$.data.type"))
                                            {
                                                vmdisk.StorageType = jsonDiskStorageInfo.XText;
                                            }
                                            listDisks.Add(vmdisk);
                                        }
                                    }
                                }
                            }
                        }
                        for (int j = 0; j < 30; j++)
                        {
                            if (jsonrc.TryXPath("$.data.scsi" + j.ToString()))
                            {
                                disksinfo = jsonrc.XText;
                                if (disksinfo != "")
                                {
                                    GetVolumeStorageDiskInfo(disksinfo, ref vstorage, ref vvolume, ref isDisk);

                                    if (isDisk && vstorage != null && vvolume != null)
                                    {
                                        string? detailDisk = apiClient.GetDiskInfo(node, vstorage, vvolume, ticket);
                                        if (detailDisk != null)
                                        {
                                            var jsonDiskStorageInfo = JSONManager.ParseJSONFromString(apiClient.GetStorageInfo(node, vstorage, ticket));

                                            VirtualMachieDisk vmdisk = new VirtualMachieDisk();
                                            vmdisk.FromJson(detailDisk);
                                            vmdisk.DType = "SCSI";
                                            vmdisk.name = "scsi" + j.ToString();
                                            vmdisk.config = disksinfo;
                                            // Only SCSI entries also copy the parsed volume name
                                            // onto the disk object.
                                            vmdisk.volume = vvolume;
                                            if (jsonDiskStorageInfo != null && jsonDiskStorageInfo.TryXPath("$.data.type"))
                                            {
                                                vmdisk.StorageType = jsonDiskStorageInfo.XText;
                                            }
                                            listDisks.Add(vmdisk);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return listDisks;
        }
        /// <summary>
        /// Handles one request message and returns the reply text, or null when the operation
        /// produces no reply. Steps run in a fixed order: parse, read op and debug, create the log
        /// on first use, reject non-login operations before login, check for an abort, dispatch,
        /// and finally mark the log successful when GetLogResult reads zero. A message that does
        /// not parse returns null without logging.
        /// </summary>
        public string? DoOperation(string message)
        {
            string? json_answer = null;
            var json = JSONManager.ParseJSONFromString(message);
            if (json != null)
            {
                string? sOperation = GetOperation(json);
                // Debug is set from every message, so a message without "debug" turns it off
                // again.
                GlobalVars.Debug = GetDebug(json);

                // The log is created once per process from the first message's "filelog", falling
                // back to the application base directory; "filelog" in later messages is ignored.
                if (GlobalVars.log == null)
                {
                    string? path_log = GetLogPath(json);
                    if (path_log == null)
                    {
                        path_log = AppDomain.CurrentDomain.BaseDirectory;
                    }
                    if (GlobalVars.Debug)
                    {
                        Console.WriteLine("filelogpath: " + path_log);
                    }
                    GlobalVars.log = new Log(path_log);
                }
                // Called on every parsed message, including those rejected below.
                GlobalVars.log.SetRunnng();

                if (sOperation == null)
                {
                    GlobalFuntions.WriteError(ErrorCode.Operation.ToString(), "No operation set");
                    // Without "op" the error is tagged with an empty operation name.
                    json_answer = JSONManager.PrepareErrorToSend("", RalraVel.ErrorCode.Operation, null);
                }
                else
                {
                    // The status and log are labelled with the operation before the login check,
                    // so rejected requests are logged under their own name.
                    GlobalFuntions.SetStatus(sOperation, "");
                    GlobalFuntions.WriteStatusInfo("Operation", sOperation);
                    GlobalFuntions.SetLogOperation(sOperation);

                    // Every operation except DoLogin, including DoClose and Abort, is refused
                    // until a login has succeeded.
                    if (sOperation != RalraVel.Operation.DoLogin && !isLogged)
                    {
                        GlobalFuntions.WriteError(ErrorCode.Login.ToString(), "Not logined to host");
                        json_answer = JSONManager.PrepareErrorToSend(sOperation, RalraVel.ErrorCode.Login, null);
                    }
                    else
                    {
                        // A non-null answer here means the request is answered with the abort
                        // result and no handler runs.
                        json_answer = GlobalFuntions.ControlIfAbortedByUser(sOperation);
                        if (json_answer == null)
                        {
                            if (sOperation == RalraVel.Operation.DoLogin)
                            {
                                json_answer = Login(json);
                            }
                            else if (sOperation == RalraVel.Operation.DoClose)
                            {
                                // DoClose and Abort only set global flags and produce no reply
                                // text.
                                GlobalVars.CloseProgram = true;
                            }
                            else if (sOperation == RalraVel.Operation.Abort)
                            {
                                // This flag is set only by the Abort operation in this class;
                                // ControlIfAbortedByUser is called before each handler runs and
                                // inside the long-running ones.
                                GlobalVars.aborted = true;
                            }
                            else if (sOperation == RalraVel.Operation.GETVerHost)
                            {
                                // The version cached at login is reused, so the host is only asked
                                // again when none was stored.
                                if (GlobalVars.HostVersion == null)
                                {
                                    json_answer = GetVersion();
                                }
                                else
                                {
                                    json_answer = JSONManager.PrepareDataToSend(Operation.GETVerHost, null, null, null, null, "{\"data\":{\"version\":\"" + GlobalVars.HostVersion + "\"}}", null);
                                }
                            }
                            else if (sOperation == RalraVel.Operation.GETLSCluster)
                            {
                                json_answer = GetClusterInfo();
                            }
                            else if (sOperation == RalraVel.Operation.GETLSNode)
                            {
                                json_answer = GetNodeList();
                            }
                            else if (sOperation == RalraVel.Operation.GETLSVM)
                            {
                            }
                            else if (sOperation == RalraVel.Operation.GETLSVMDET)
                            {
                                // false selects the summary listing; true below adds volume and
                                // storage details to every disk.
                                json_answer = GetListVMDet(json, false);
                            }
                            else if (sOperation == RalraVel.Operation.GetVM)
                            {
                                json_answer = GetListVMDet(json, true);
                            }
                            else if (sOperation == RalraVel.Operation.GetVMConf || sOperation == RalraVel.Operation.GetVMDiskInfo)
                            {
                            }
                            else if (sOperation == RalraVel.Operation.BKVM)
                            {
                                json_answer = BackupVm(json);
                            }
                            else if (sOperation == RalraVel.Operation.REVM)
                            {
                                json_answer = RestoreVM(json);
                            }
                            else if (sOperation == RalraVel.Operation.GetLSNOST)
                            {
                                json_answer = GetNodeStorage(json);
                            }
                            else
                            {
                                // Any other operation name is answered with an Unknown error.
                                GlobalFuntions.WriteError(ErrorCode.Unknown.ToString(), "Unknow oepration");
                                json_answer = JSONManager.PrepareErrorToSend(sOperation, RalraVel.ErrorCode.Unknown, null);
                            }
                            // Runs after every dispatched branch, including the unknown-operation
                            // one.
                            if (GlobalFuntions.GetLogResult == 0)
                            {
                                GlobalFuntions.SetlogSuccess();
                            }
                        }
                    }


                }
            }
            return json_answer;
        }
    }
}

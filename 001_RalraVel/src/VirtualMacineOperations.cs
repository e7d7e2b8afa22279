/*
 * Wraps the virtual machine API and SSH clients with backup and restore steps: taking and removing
 * snapshots, reading a machine's config and status, creating a machine from a saved config, and
 * creating and attaching disks. MakeSnapShot quiesces a running guest, either by a guest-agent
 * freeze or by suspending it, then takes the snapshot and always thaws or resumes in a finally
 * block. GetVirtualMachineTypeOS and IsStarted read the JSON text returned by
 * GetVirtualMachineConfig and GetVirtualMachineStatus, which gives MakeSnapShot its agent and
 * running flags. Most API calls return a task id, and success depends on WaitForTaskCompletion for
 * that task. Progress goes out through PipeManager, and failures are logged and reported as null,
 * false or 0.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using nsoftware.IPWorks;

namespace RalraVel
{
/// <summary>
/// Only static methods and no fields, so calls share no state beyond the clients and ticket passed
/// in.
/// </summary>
public class VirtualMacineOperations
{
    /// <summary>
    /// Returns the snapshot name, or null if the snapshot request, its task or the call threw.
    /// warningcode is only written on a quiesce or release failure: 3 when freeze, suspend or
    /// resume failed, 4 when thaw failed. A failed freeze or suspend does not stop the snapshot.
    /// </summary>
    public static string MakeSnapShot(string node, string vmid, string ostype, bool agentInstalled, bool VMIsStarted, APIClient apiClient, SSHClient sshclient, ApiTicket ticket, ref int warningcode)
    {
       // Built from local time down to the second, so two snapshots of the same machine within one
       // second get the same name.
       string SnapName = "ib-snapshot-" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");
       // Set only after a successful freeze, so the finally block thaws only what it froze.
       bool flderror = false;
       bool weUsedSuspend = false;
       // A stopped machine is snapshotted as is, with no freeze or suspend.
       if (VMIsStarted)
       {
                // With a guest agent the filesystems are frozen. Without one the whole machine is
                // suspended.
                if (agentInstalled)
                {
                    GlobalFuntions.WriteLog("Send Freeze CMD");
                    PipeManager.SendOperationStatus(Operation.BKVM, node, vmid, null, (int)OperationStatus.VmSuspendStep1, null, null, null);
                    if (!sshclient.SendFreezeCMD(vmid))
                    {
                        warningcode = 3;
                    }
                    else
                    {
                        flderror = true;
                    }
                }
                else
                {
                    PipeManager.SendOperationStatus(Operation.BKVM, node, vmid, null, (int)OperationStatus.VmSuspendStep1, null, null, null);
                    GlobalFuntions.WriteLog("Suspend Virtual Machine");
                    if (!sshclient.SendSuspendResume(vmid, false))
                    {
                        PipeManager.SendOperationStatus(Operation.BKVM, node, vmid, null, (int)OperationStatus.VmSuspendStep1, null, null, null);
                        warningcode = 3;
                    }
                    else
                    {
                        weUsedSuspend = true;
                    }
                }
         }

       try
        {
                PipeManager.SendOperationStatus(Operation.BKVM, node, vmid, null, (int)OperationStatus.VmSnapshot, 1, null, null);
                var snapOut = apiClient.MakeSnaphot(node, vmid, SnapName, false, ticket);
                string executionResult = "";
                // A null task id counts as failure without waiting. Progress 1 is sent before the
                // request and 100 only after the task completes.
                if (snapOut != null && apiClient.WaitForTaskCompletion(Operation.CREATESNAP, snapOut, node, ticket, ref executionResult))
                {
                    PipeManager.SendOperationStatus(Operation.CREATESNAP, node, vmid, null, (int)OperationStatus.VmSnapshot, 100, null, null);
                }
                else
                {
                    SnapName = null;
                }
        }
        catch (Exception ex)
        {
            GlobalFuntions.WriteError(((int)APIErrorsCode.MakeSnaphot).ToString(), "MakeSnaphot EX: " + ex.Message);
            SnapName = null;
        }
        finally
        {
                // Runs on success, failure and exception alike, so a frozen or suspended guest is
                // always released. The flags keep these steps to the path actually taken.
                if (flderror)
                {
                    PipeManager.SendOperationStatus(Operation.BKVM, node, vmid, null, (int)OperationStatus.VmSuspendStep2, null, null, null);
                    GlobalFuntions.WriteLog("Send FreezeThaw CMD");
                    if (!sshclient.SendFrezeThawCMD(vmid))
                        warningcode = 4;
                }
                if (weUsedSuspend)
                {
                    GlobalFuntions.WriteLog("Resume Virtual Machine");
                    if (!sshclient.SendSuspendResume(vmid, true))
                    {
                            PipeManager.SendOperationStatus(Operation.BKVM, node, vmid, null, (int)OperationStatus.VmSuspendStep1, null, null, null);
                            warningcode = 3;
                    }
                }
        }
       return SnapName;
    }

    /// <summary>
    /// Sends the removal, reports progress 1, then waits for the task. True only when a task id
    /// came back and the task completed.
    /// </summary>
    public static bool RemoveSnapShot(string node, string vm, string snapName, APIClient apiClient, ApiTicket ticket)
    {
        bool p = false;
        var snapRemOut = apiClient.RemoveSnapshot(node, vm, snapName, ticket);
        PipeManager.SendOperationStatus(Operation.BKVM, node, vm, null, (int)OperationStatus.VmSnapshotRemove, 1, null, null);
        string executionResult = "";
        if (snapRemOut != null && apiClient.WaitForTaskCompletion(Operation.REMOVESNAP, snapRemOut, node, ticket, ref executionResult))
        {
            PipeManager.SendOperationStatus(Operation.BKVM, node, vm, null, (int)OperationStatus.VmSnapshotRemove, 100, null, null);
            p = true;
        }
        return p;
    }

    // Save Virtual Machine QEMU Configuration in the specified path
    public static string SaveVirtualMachineConfig(string node, string vm, APIClient apiClient, ApiTicket ticket, string path)
    {
        // If the file write throws, r already holds the config, so the caller still gets the text
        // even though the error was logged.
        string r = null;
        try
        {
            r = apiClient.GetVirtualMachineConfig(node, vm, ticket);
            if (r != null)
            {
                // Always writes to the same file name in path, overwriting any earlier copy.
                File.WriteAllText(Path.Combine(path, "VirtualMachineConfig.ibc"), r);
            }
        }
        catch (Exception ex)
        {
            GlobalFuntions.WriteError(((int)APIErrorsCode.SaveVMConfig).ToString(), "Save virtual machine config failed EX: " + ex.Message);
        }
        return r;
    }

    /// <summary>
    /// Same call as SaveVirtualMachineConfig but nothing is written. Returns null on exception,
    /// logged under the SaveVMConfig error code.
    /// </summary>
    public static string GetVirtualMachineConfig(string node, string vm, APIClient apiClient, ApiTicket ticket)
    {
        string r = null;
        try
        {
            r = apiClient.GetVirtualMachineConfig(node, vm, ticket);
        }
        catch (Exception ex)
        {
            GlobalFuntions.WriteError(((int)APIErrorsCode.SaveVMConfig).ToString(), "Get virtual machine config failed EX: " + ex.Message);
        }
        return r;
    }

    /// <summary>
    /// Returns the raw status JSON text, which IsStarted interprets. Null on exception.
    /// </summary>
    public static string GetVirtualMachineStatus(string node, string vm, APIClient apiClient, ApiTicket ticket)
    {
        string r = null;
        try
        {
            r = apiClient.GetVirtualMachineStatus(node, vm, ticket);
        }
        catch (Exception ex)
        {
            GlobalFuntions.WriteError(((int)APIErrorsCode.SaveVMConfig).ToString(), "Get virtual machine status failed EX: " + ex.Message);
        }
        return r;
    }

    // Get Virtual Machine QEMU OS Type from Virtual Machine Configuration passed as argument
    public static string GetVirtualMachineTypeOS(string virtualmachineconfig, ref string vmName, ref bool AgentInstalled)
    {
        // Other is also the result when the text does not parse or has no $.data.ostype.
        string ty = OSType.Other;
        // Reset first, so a missing agent key or unparseable config reports no agent.
        AgentInstalled = false;
        var parsedJSON = JSONManager.ParseJSONFromString(virtualmachineconfig, false);
        if (parsedJSON != null)
        {
            if (parsedJSON.TryXPath("$.data.ostype"))
            {
                var os = parsedJSON.XText;

                if (os == OSType.Win11 || os == OSType.Winxp || os == OSType.Win2k || os == OSType.Win10 || os == OSType.Win2k3 ||
                    os == OSType.Win2k8 || os == OSType.Win7 || os == OSType.Win8 || os == OSType.WinVista)
                {
                    ty = OSType.GRPWindows;
                }
                else
                {
                    switch (os)
                    {
                        case OSType.Linux24:
                        case OSType.Linux26:
                            ty = OSType.GRPLinux;
                            break;
                        case OSType.Solaris:
                            ty = OSType.Solaris;
                            break;
                        default:
                            ty = OSType.Other;
                            break;
                    }
                }
            }

            if (parsedJSON.TryXPath("$.data.agent"))
                AgentInstalled = parsedJSON.XText == "1";

            // vmName keeps the caller's value when the config has no name.
            if (parsedJSON.TryXPath("$.data.name"))
                vmName = parsedJSON.XText;
        }
        return ty;
    }

    /// <summary>
    /// True only when $.data.status is exactly "running". Null, unparseable or other statuses give
    /// false.
    /// </summary>
    public static bool IsStarted(string VirtualMachineStatus)
    {
        bool p = false;
        if (VirtualMachineStatus != null)
        {
            var parsedJSON = JSONManager.ParseJSONFromString(VirtualMachineStatus, false);
            if (parsedJSON != null && parsedJSON.TryXPath("$.data.status"))
            {
                p = parsedJSON.XText == "running";
            }
        }
        return p;
    }

    /// <summary>
    /// Returns the new machine id, or 0 on any failure. The request is rebuilt from the saved
    /// config's $.data with a new node, name and next free id. Identity fields are dropped, disk
    /// entries are left out, and the boot order is filtered to the disks being restored.
    /// </summary>
    public static int CreateVirtualMachine(string Node, string VmRestoreName, List<VirtualMachieDisk> disks, string RestoreVMConfiFilePath, ref string ExitStatus, APIClient apiClient, ApiTicket ticket)
    {
        ExitStatus = "";
        int VMID = 0;
        try
        {

            // An empty path is logged and returns 0 before any API call.
            if (RestoreVMConfiFilePath != "")
            {
                // A non-positive id from the API skips creation entirely.
                VMID = apiClient.GetVMNextID(ticket, Node);
                if (VMID > 0)
                {

                    JSON p, buildJSON;
                    p = JSONManager.ParseJSONFromFile(RestoreVMConfiFilePath);
                    buildJSON = JSONManager.InitializeJSON(false);
                    if (p != null)
                    {

                        // Without a $.data object the id is reset, so no create request is sent.
                        if (p.TryXPath("$.data"))
                        {
                            int q = p.XChildren.Count;
                            buildJSON.StartObject();
                            buildJSON.PutProperty("node", Node, 2);
                            buildJSON.PutProperty("name", VmRestoreName, 2);
                            if (VMID > 0)
                            {
                                buildJSON.PutProperty("vmid", VMID.ToString(), 3);
                            }
                            for (int i = 0; i < q; i++)
                            {
                                // These keys identify or describe the source machine and are
                                // skipped so they cannot clash with the new node, name and id set
                                // above.
                                if (p.XChildren[i].Name == "name" || p.XChildren[i].Name == "vmgenid" || p.XChildren[i].Name == "vmid" || p.XChildren[i].Name == "node" || p.XChildren[i].Name == "meta" || p.XChildren[i].Name == "digest" || p.XChildren[i].Name == "parent")
                                {

                                }
                                else if (p.XChildren[i].Name == "boot")
                                {
                                    // Only the "order=" form is rebuilt. Any other boot value is
                                    // dropped. For example "order=scsi0;ide2;net0", with disks
                                    // holding only scsi0, becomes "order=scsi0".
                                    var DeviceOrderBoot = p.XChildren[i].XText.Split('=');
                                    if (DeviceOrderBoot[0] == "order")
                                    {
                                        string neworderboot = "order=";
                                        bool isfirst = true;
                                        var deviceorderboot = DeviceOrderBoot[1].Split(';');
                                        for (int h = 0; h < deviceorderboot.Length; h++)
                                        {
                                            VirtualMachieDisk vmdisk = disks.Find(x => x.name == deviceorderboot[h]);
                                            if (vmdisk != null)
                                            {
                                                if (isfirst)
                                                {
                                                    neworderboot += $"{vmdisk.name}";
                                                    isfirst = false;
                                                }
                                                else
                                                {
                                                    neworderboot += $";{vmdisk.name}";
                                                }
                                            }
                                        }

                                        // isfirst still true means no device matched, so boot is
                                        // omitted rather than sent as a bare "order=".
                                        if (!isfirst)
                                            buildJSON.PutProperty(p.XChildren[i].Name, neworderboot, 2);
                                    }
                                }
                                else
                                {

                                    // scsihw is copied here because the next check would otherwise
                                    // skip it, since its name starts with "scsi".
                                    if (p.XChildren[i].Name == "scsihw")
                                        buildJSON.PutProperty(p.XChildren[i].Name, p.XChildren[i].XText, 2);

                                    // Disk and disk-like entries are left out of the create
                                    // request. AddDiskToVM can attach disks afterwards by label.
                                    if (p.XChildren[i].Name.StartsWith("ide") || p.XChildren[i].Name.StartsWith("sata") || p.XChildren[i].Name.StartsWith("scsi") || p.XChildren[i].Name.StartsWith("virtio") || p.XChildren[i].Name.StartsWith("efidisk0") || p.XChildren[i].Name.StartsWith("tpmstate0"))
                                    {
                                    }
                                    else
                                    {
                                        // The type code passed to PutProperty follows the element
                                        // type: 2 for string, 3 for number, 4 for bool. Values of
                                        // any other type, such as objects or arrays, are not
                                        // copied.
                                        if (p.XChildren[i].ElementType == TXElementTypes.etString)
                                            buildJSON.PutProperty(p.XChildren[i].Name, p.XChildren[i].XText, 2);
                                        if (p.XChildren[i].ElementType == TXElementTypes.etNumber)
                                            buildJSON.PutProperty(p.XChildren[i].Name, p.XChildren[i].XText, 3);
                                        if (p.XChildren[i].ElementType == TXElementTypes.etBool)
                                            buildJSON.PutProperty(p.XChildren[i].Name, p.XChildren[i].XText, 4);
                                    }
                                }
                            }

                            buildJSON.EndObject();
                            // The built object is parsed before CreateVm is handed the JSON
                            // object.
                            buildJSON.Parse();
                        }
                        else
                        {
                            VMID = 0;
                        }
                    }
                    if (VMID > 0)
                    {
                        var s = apiClient.CreateVm(ticket, Node, buildJSON);
                        if (s != null)
                        {
                            // ExitStatus receives the task's exit text, which is logged when the
                            // wait fails.
                            if (!apiClient.WaitForTaskCompletion(Operation.CREATEVM, s, Node, ticket, ref ExitStatus))
                            {

                                var e = (int)APIErrorsCode.CreateVirtualMachine;
                                GlobalFuntions.WriteError(e.ToString(), $"Error : {ExitStatus}");
                                VMID = 0;
                            }
                        }
                        else
                        {
                            VMID = 0;
                        }
                    }
                }
            }
            else
            {
                var e = (int)APIErrorsCode.CreateVirtualMachine;
                GlobalFuntions.WriteError(e.ToString(), $"Restore path void");
                VMID = 0;
            }

        }
        catch (Exception ex)
        {
            var e = (int)APIErrorsCode.CreateVirtualMachine;
            GlobalFuntions.WriteError(e.ToString(), "Create virtual machine failed EX: " + ex.Message);
            VMID = 0;
        }
        return VMID;
    }

    /// <summary>
    /// Sends filename, format, vmid, size and storage as JSON text and returns CreateLvmDisk's
    /// result. If serialization yields empty output, null is returned without calling the API.
    /// </summary>
    public static string CreateLvmDisk(string node, string storage, int vmid, VirtualMachieDisk Disk, APIClient aPIClient, ApiTicket apiTicket)
    {
        string returnvar = null;
        JSON apiData = JSONManager.InitializeJSON(false);
        apiData.StartObject();
        apiData.PutProperty("filename", Disk.NewDiskName, 2);
        apiData.PutProperty("format", Disk.format, 2);
        // Sent with type code 2, the same code used for the string fields, while other requests
        // here send vmid with 3.
        apiData.PutProperty("vmid", vmid.ToString(), 2);
        apiData.PutProperty("size", Disk.NewDiskSize, 2);
        apiData.PutProperty("storage", storage, 2);
        apiData.EndObject();
        apiData.Flush();
        string outputdata = apiData.OutputData;
        if (outputdata != "")
        {
            returnvar = aPIClient.CreateLvmDisk(node, storage, vmid, outputdata, apiTicket);
        }
        return returnvar;
    }

    /// <summary>
    /// Returns false without a request when VMID is not positive or either the label or the config
    /// is null. Otherwise the result is whether the edit task completed.
    /// </summary>
    public static bool AddDiskToVM(string Node, int VMID, string disklabel, string diskconfig, ref string ExitStatus, APIClient apiClient, ApiTicket ticket)
    {
        ExitStatus = "";
        bool returnvar = false;
        if ((VMID > 0) && (disklabel != null) && (diskconfig != null))
        {
            JSON AddVM_APIData = JSONManager.InitializeJSON(false);
            AddVM_APIData.StartObject();
            AddVM_APIData.PutProperty("node", Node, 2);
            AddVM_APIData.PutProperty("vmid", VMID.ToString(), 3);
            // The label becomes the property name. For example, label "scsi0" with a volume spec
            // as diskconfig sets scsi0 on the machine.
            AddVM_APIData.PutProperty(disklabel, diskconfig, 2);
            AddVM_APIData.EndObject();
            AddVM_APIData.Flush();
            string s = apiClient.EditVM(ticket, Node, VMID, AddVM_APIData);
            if (s != null)
            {
                returnvar = apiClient.WaitForTaskCompletion(Operation.ADDDISKTOVM, s, Node, ticket, ref ExitStatus);
            }
        }
        return returnvar;
    }

    /// <summary>
    /// Lists the storage content and keeps volume ids belonging to this machine. Returns an empty
    /// list, never null, when the response is empty, does not parse or has no data array.
    /// </summary>
    public static List<string> GetVmLvmVolumes(string node, string storage, int vmid, APIClient apiClient, ApiTicket ticket)
    {
        List<string> VmLvmVolumes = new List<string>();

        string storageContentResponse = apiClient.GetStorageContent(node, storage, ticket);
        if (string.IsNullOrEmpty(storageContentResponse))
            return VmLvmVolumes;

        // Parse the response
        var jsonResponse = JSONManager.ParseJSONFromString(storageContentResponse, false);
        if (jsonResponse == null)
        {
            return VmLvmVolumes;
        }

        // Extract volid from each object in the "data" array
        if (jsonResponse.TryXPath("$.data") && jsonResponse.XElementType == JSONXElementTypes.etArray)
        {
            // The count comes from $.data before the loop. Each TryXPath below uses an absolute
            // path, so moving the cursor into one element does not affect the next.
            int count = jsonResponse.XChildren.Count;
            for (int i = 0; i < count; i++)
            {
                if (jsonResponse.TryXPath($"$.data[{i}].volid"))
                {
                    string volid = jsonResponse.XText;

                    // The trailing "-disk-" keeps ids exact. For vmid 10, "vm-10-disk-0" matches
                    // but "vm-100-disk-0" does not, because its text after "vm-10" is "0-disk".
                    if (volid.Contains($"vm-{vmid}-disk-"))
                    {
                        VmLvmVolumes.Add(volid);
                    }
                }
            }
        }

        return VmLvmVolumes;
    }
}
}

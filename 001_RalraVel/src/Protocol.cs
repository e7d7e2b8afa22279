/*
 * Defines the shared vocabulary of the pipe protocol: backup type letters, error, warning and
 * status codes, operation names, storage and disk format strings, and the fixed file names.
 * JSONManager builds and reads the JSON messages that carry these values. PrepareDataToSend,
 * PrepareErrorToSend and PrepareAbortedByUser stamp a "response" envelope with op and a "result"
 * of "1" or "0", and JsonResultHasError reads that result back. Status, progress and
 * transfer-complete messages use their own command values instead. The parse helpers return null
 * on failure, so every caller must check before using the component. IniFile wraps the Win32
 * profile string functions for INI settings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Timers;

using System.IO;
using nsoftware.IPWorks;

using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using nsoftware.IPWorksIPC;
using Renci.SshNet;



namespace RalraVel
{
    /// <summary>
    /// From Protocol PIPE Class
    /// </summary>
    internal class BackupTypes
    {
        /// <summary>
        /// One-letter markers for the three backup kinds; they are plain string values, so a match
        /// depends on the exact uppercase letter.
        /// </summary>
        public const string Full = @"F";
        public const string Incremental = @"I";
        public const string Differential = @"D";


    }
    /// <summary>
    /// Error codes returned in ERROR responses.
    /// </summary>
    public class ErrorCodes
    {
        /// <summary>
        /// These codes travel as the "errorcode" string of a result-"0" response built by
        /// PrepareErrorToSend, and JsonResultHasError parses them back into an int.
        /// </summary>
        internal const int NOOP = 1;
        internal const int NOTLOGINED = 2;
        internal const int LOGINERR = 3;
        internal const int UNKNOWOPERATION = 4;
        internal const int OPFAILED = 5;
        internal const int NOLOGINPAR = 6;
        internal const int PARAMNOTCORRECT = 7;
        internal const int DESTPATHNOTEXIST = 8;
        internal const int CREATEPATHFILE = 9;
        internal const int DOWNVMCONF = 10;
        internal const int CREATEVMSNAPSHOT = 11;
        internal const int SAVECONFIGURATIONDISK = 12;
        internal const int DOWNLOADDISK = 13;
        internal const int NODISKTODOWNLOAD = 14;
        internal const int ADDINGDISK = 15;
        internal const int UPLOADDISK = 16;
        internal const int CREATEVM = 17;
        internal const int NODISKS = 18;
        internal const int NODISKFILE = 19;
        internal const int SOURCEPATH = 20;
        internal const int NETWORKAUTH = 21;
        internal const int WRITEDESTPAHT = 22;
        internal const int APITIMEOUT = 23;
        internal const int TokenRefreshFailed = 24;

        // Names the backup code uses for the codes above.
        internal const int NoError = 0;
        /// <summary>
        /// These aliases reuse the numbers above, so a received code cannot show which alias
        /// produced it; for example ErrorCreationBackupPath and DiskErrorCreationBackupPath are
        /// both 9.
        /// </summary>
        internal const int BackupErrorDestinationParameter = PARAMNOTCORRECT;
        internal const int BackupErrorDestinationDoNotExist = DESTPATHNOTEXIST;
        internal const int ErrorCreationBackupPath = CREATEPATHFILE;
        internal const int DiskErrorCreationBackupPath = CREATEPATHFILE;
        internal const int BackupErrorVMConfiguration = DOWNVMCONF;
        internal const int BackupErrorSnapShot = CREATEVMSNAPSHOT;
        internal const int BackupErrorVMDisk = SAVECONFIGURATIONDISK;
        internal const int BackupErrorDroppingDisk = DOWNLOADDISK;
        internal const int BackupErrorNoDiskFound = NODISKTODOWNLOAD;
        /// <summary>
        /// The value comes from WarningCodes and is 1, the same number as NOOP. Whether 1 is a
        /// warning or an error depends on whether it arrived in a "warnings" array or an
        /// "errorcode" field.
        /// </summary>
        internal const int BackupWarningSnapShotNotRemoved = WarningCodes.SNAPSHOTNOTREMOVED;
    }

    /// <summary>
    /// generic variables
    /// </summary>
    internal class GlobalConstants
    {
        /// <summary>
        /// Fixed names of the backup metadata files, used as written with their extensions.
        /// </summary>
        public const string BackuopInfoFileName = @"backupinfo.ibi";
        public const string VirtaulMachineConfigFileName = @"VirtualMachineConfig.ibc";
        public const string VirtaulMachineDisksFileName = @"VirtualMachineDisks.ibc";


        /// <summary>
        /// The trailing slash means a file name can be appended directly to form a full remote
        /// path.
        /// </summary>
        public const string RemoteTempDirLvm = @"/var/lib/vz/tmp/";
        //
        // Summary:
        //     storage type for LVM
        public const string StorageLVM = @"lvm";
        //
        // Summary:
        //     storage type for LVM thin
        public const string StorageLVMThin = @"lvmthin";
        //
        // Summary:
        //     storage type for ZFS
        public const string StorageZFSpool = @"zfspool";
        public const string StorageDir = "dir";


        /// <summary>
        /// Each format name has a matching extension with a leading dot, so "disk0" + DiskExtQCOW2
        /// gives "disk0.qcow2".
        /// </summary>
        public const string DiskFormatRaw = @"raw";
        public const string DiskExtRaw = @".raw";
        public const string DiskFormatQCOW2 = @"qcow2";
        public const string DiskExtQCOW2 = @".qcow2";

        /// <summary>
        /// Runtime license given to every IPWorks JSON component created in JSONManager. Because it
        /// is static readonly rather than const, it is read at run time instead of being copied
        /// into callers at compile time.
        /// </summary>
        public static readonly string LicenseRuntime = @"YOUR_IPWORKS_RUNTIME_LICENSE";
        public const string PrefixNamedPipe = @"Global\IBPM";
        /// <summary>
        /// A separate runtime license for the IPWorks IPC components, distinct from the JSON one
        /// above.
        /// </summary>
        public static readonly string PipeLicenseRuntime = @"YOUR_IPWORKS_IPC_RUNTIME_LICENSE";
       
        
        /// <summary>
        /// Evaluated once, when the class is first touched, so later reads return the same text for
        /// the rest of the process.
        /// </summary>
        public static readonly string OSVersion = Environment.OSVersion.VersionString;



    }

    public class InfoStatusCodes
    {
        /// <summary>
        /// Status codes travel as decimal strings in the "status" field of INFOSTATUS messages from
        /// PrepareToSendStatus and PROGOP messages from PrepareToSendProgress; the sequence has no
        /// value 2.
        /// </summary>
        internal const int TRYLOGIN = 0;
        internal const int LOGINOK = 1;
        internal const int TRYGETVERSION = 3;
        internal const int TRYGETHOSTNODES = 4;
        internal const int TRYGETNODEVMS = 5;
        internal const int TRYBACKUPVM = 6;
        internal const int CHECKDESTPATH=7;
        internal const int MAKEDESTPATH = 8;
        internal const int STARTFULLBACKUP = 9;
        internal const int LOADVMCONF = 10;
        internal const int CHECKVMDISKS = 11;
        internal const int DOWNLOADVMCONF = 12;
        internal const int CREATEVMSNAPSHOT = 13;
        internal const int STARTDOWNLOADDISK = 14;
        internal const int SAVECONFIGURATIONDISK = 15;
        internal const int REMOVESNAPSHOT = 16;
        internal const int ENDBACKUPVM = 17;
        internal const int CHECKVMFILE = 18;
        internal const int CREATEVM = 19;
        internal const int STARTUPDISK = 20;
        internal const int FREEZE = 21;
        internal const int THAW = 22;
        internal const int DOWNLOADINGDISK = 23;
        internal const int UPLOADINGDISK= 24;
        internal const int INITSNAPSHOT = 25;
        internal const int UPLOADINGRAW = 26;



    }

    /// <summary>
    /// From Protocol PIPE Clas
    /// </summary>
    internal class Operation
    {
        /// <summary>
        /// These values are the strings sent in the "op" field, and they do not always match the
        /// field names: STDWDS is sent as "DWDS" and GetLSVMDisk as "GVLSMDisk", so a receiver must
        /// match on the value.
        /// </summary>
        public static string DoLogin = "DoLogin";
        public static string DoClose = "DoClose";
        public static string Abort = "Abort";
        public static string GETHostTree = "GHostTree";
        public static string GETVerHost = "GVerHost";
        public static string GETLSNode = "GLSNode";
        public static string GETLSCluster = "GLSCluster";
        public static string GETLSVM = "GLSVM";
        public static string GETLSVMDET = "GLSVMDET";
        public static string GetVMConf = "GVMConf";
        public static string GetVMDiskInfo = "GVMDiskInfo";
        public static string GetLSVMDisk = "GVLSMDisk";
        public static string GetLSVMSnsh = "GLSVMSnsh";
        public static string BKVM = "BKVM";
        
        public static string CRSNAP = "CRSNAP";
        public static string RESNAP = "RESNAP";

        public static string REVM = "REVM";
        public static string CREATESNAP = "CREATESNAP";
        public static string REMOVESNAP = "REMOVESNAP";

        public static string ADDDISKTOVM = "ADDDISKTOVM";
        public static string CREATEVM = "CREATEVM";
        
        public static string STDWCF = "STDWCF";
        public static string STDESS = "STDESS";
        public static string STCRVM = "STCRVM";
        public static string STCRSS = "STCRSS";
        public static string STDWDS = "DWDS";
        public static string STREDS = "REDS";


        /// <summary>
        /// These four serve as "command" values rather than "op" values: PROGOP in progress
        /// messages, DOWNOK and UPLOADOK in transfer-complete messages, and INFOSTATUS in status
        /// messages.
        /// </summary>
        public static string PROGOP = "PROGOP";
        public static string DOWNOK = "DOWNOK";
        public static string UPLOADOK= "UPLOADOK";
        public static string INFOSTATUS = "INFOSTATUS";

        public static string GetLSNOST = "GLSNOST";
        public static string GetVM = "GVM";

    }
    /// <summary>
    /// From Protocol PIPE Clas
    /// </summary>
    public class OSType
    {
        /// <summary>
        /// The Windows and other codes are static readonly, while the Linux and Solaris codes are
        /// const, so only the const ones can be used as switch case labels.
        /// </summary>
        public static readonly string Other = @"other";
        public static readonly string Winxp = @"wxp";
        public static readonly string Win2k = @"w2k";
        public static readonly string Win2k3 = @"w2k3";
        public static readonly string Win2k8 = @"w2k8";
        public static readonly string WinVista = @"wvista";
        public static readonly string Win7 = @"win7";
        public static readonly string Win8 = @"win8";
        public static readonly string Win10 = @"win10";
        public static readonly string Win11 = @"win11";
        public const string Linux24 = @"l24";
        public const string Linux26 = @"l26";
        public const string Solaris = @"solaris";
        public static readonly string GRPWindows = @"WINDOWS";
        public static readonly string GRPLinux = @"LINUX";
        public static readonly string GRPSolaris = @"SOLARIS";
        public static readonly string GRPOther = @"OTHER";


    }

    public class WarningCodes
    {
        /// <summary>
        /// Warnings go into the "warnings" array that PrepareDataToSend writes, as {"code":"n"}
        /// entries; their numbers overlap with ErrorCodes.
        /// </summary>
        internal const int SNAPSHOTNOTREMOVED = 1;
        internal const int NOVMAGENT = 2;
        internal const int NOVMFREEZE = 3;
        internal const int NOVMUNFREEZE = 4;
      
    }



    /// <summary>
    /// Methods to read/write JSON
    /// </summary>
    internal class JSONManager
    {
        /// <summary>
        /// Numeric arguments for the value type and insert position parameters of the IPWorks JSON
        /// PutProperty and InsertProperty calls. Every property in this class uses ValueTypeString,
        /// so sizes, codes and counts all go out as JSON strings.
        /// </summary>
        private const int ValueTypeString = 2;
        private const int PositionBefore = 0;
        private const int PositionFirstChild = 2;

        /// <summary>
        /// Creates a component ready for writing, with DOM building, the license and the same
        /// string options the parse helpers use. Output is unindented unless PrettyPrint is
        /// requested.
        /// </summary>
        public static JSON InitializeJSON(Boolean PrettyPrint = false)
        {
            JSON Json = new  JSON();
            Json.BuildDOM = true;
            Json.RuntimeLicense = GlobalConstants.LicenseRuntime;
            Json.Config("StringProcessingOptions=3");
            Json.Config("EscapeForwardSlashes=false");

            if (PrettyPrint)
            {
                Json.Config("PrettyPrint=true");
            }

            return Json;
        }

        /// <summary>
        /// Any exception during setup or parsing makes this return null, so callers must
        /// null-check. With null text it returns a configured component that has parsed nothing,
        /// not null.
        /// </summary>
        public static JSON ParseJSONFromString(string text,Boolean PrettyPrint = false)
        {
            JSON Json= new JSON();

            try
            {
                Json.RuntimeLicense = GlobalConstants.LicenseRuntime;
                Json.Config("StringProcessingOptions=3");
                Json.Config("EscapeForwardSlashes=false");

                if (PrettyPrint)
                {
                    Json.Config("PrettyPrint=true");
                }
                Json.BuildDOM = true;

                if (text != null)
                {
                    Json.InputData = text;
                    Json.Parse();
                }
                   
            }
            catch
            {
                Json = null;
                
            }
           
            return Json;
        }

        /// <summary>
        /// Returns null for a null path, a missing file or any parse failure; only an existing file
        /// that parses yields a component.
        /// </summary>
        public static JSON ParseJSONFromFile(string Path)
        {
            JSON Json= new JSON();

            
            if(Path != null)
            {
                if (File.Exists(Path))
                {
                    try
                    {
                        Json.RuntimeLicense = GlobalConstants.LicenseRuntime;
                        Json.Config("StringProcessingOptions=3");
                        Json.Config("EscapeForwardSlashes=false");
                        Json.BuildDOM = true;

                        if (Path != null)
                        {
                            Json.InputFile = Path;
                            Json.Parse();
                        }
                            
                    }
                   
                      
                    catch
                    {
                        Json = null;

                    }
                   

                }
                else
                {
                    Json = null;
                }
            }
            else
            {
                Json = null;
            }
            
           
            return Json;

        }

        /// <summary>
        /// Builds a success response. With data, the payload is parsed and the envelope fields are
        /// added at its root next to its "data" element. Without data, a new object is written that
        /// holds only the envelope, the optional fields and any warnings. Returns "" when data does
        /// not parse.
        /// </summary>
        public static string PrepareDataToSend(string operation, string node, string vm, string storage, string volume, string data, int[] warning = null)
        {
            string resultString = "";
            JSON json=null;

            // The warning array is written only in the no-data branch below; when a payload is
            // given, warnings are not included.
            if (data != null)
            {
                json = JSONManager.ParseJSONFromString(data, false);
                if (json != null)
                {
                      json.Overwrite = true;
                      // Overwrite lets the existing DOM be edited in place. The cursor is put on
                      // the payload's data element, whose type decides where the envelope goes.
                      json.XPath = "$.data";
                      
                      

                    // For an array payload such as {"data":[...]}, the cursor moves up to the root
                    // and each field is inserted as the root's first child, so later inserts land
                    // ahead of earlier ones. For other types, each field is inserted just before
                    // the data element. Both cases leave the fields at root level.
                    if (json.XElementType == JSONXElementTypes.tetArray)
                    {
                        json.XPath = "..";

                        
                        json.InsertProperty("command", "response", ValueTypeString, PositionFirstChild);
                        json.InsertProperty("op", operation, ValueTypeString, PositionFirstChild);
                        // "1" marks success; JsonResultHasError treats any result other than "0"
                        // as success.
                        json.InsertProperty("result", "1", ValueTypeString, PositionFirstChild);

                        if (node != null)
                        {
                            json.InsertProperty("node", node, ValueTypeString, PositionFirstChild);
                        }
                        if (vm != null)
                        {
                            json.InsertProperty("vm", vm, ValueTypeString, PositionFirstChild);
                        }
                        if (storage != null)
                        {
                            json.InsertProperty("storage", storage, ValueTypeString, PositionFirstChild);

                        }
                        if (volume != null)
                        {
                            json.InsertProperty("volume", volume, ValueTypeString, PositionFirstChild);

                        }
                        

                    }
                    else
                    {
                       
                        json.InsertProperty("command", "response", ValueTypeString, PositionBefore);
                        json.InsertProperty("op", operation, ValueTypeString, PositionBefore);
                        json.InsertProperty("result", "1", ValueTypeString, PositionBefore);

                        if (node != null)
                        {
                            json.InsertProperty("node", node, ValueTypeString, PositionBefore);
                        }
                        if (vm != null)
                        {
                            json.InsertProperty("vm", vm, ValueTypeString, PositionBefore);
                        }
                        if (storage != null)
                        {
                            json.InsertProperty("storage", storage, ValueTypeString, PositionBefore);

                        }
                        if (volume != null)
                        {
                            json.InsertProperty("volume", volume, ValueTypeString, PositionBefore);

                        }

                    }
                    // Save serializes the edited DOM, which is then read back through OutputData
                    // below.
                    json.Save();


                }



            }
            else
            {
                // Without a payload, the object is written in order: command, op, result, then the
                // optional fields that are non-null.
                json= InitializeJSON();
                json.StartObject();
                json.PutProperty("command", "response", ValueTypeString);
                json.PutProperty("op", operation, ValueTypeString);
                json.PutProperty("result", "1", ValueTypeString);

                if (node != null)
                {
                    json.PutProperty("node", node, ValueTypeString);
                }
                if (vm != null)
                {
                    json.PutProperty("vm", vm, ValueTypeString);
                }
                if (storage != null)
                {
                    json.PutProperty("storage", storage, ValueTypeString);
                }
                if (volume != null)
                {
                    json.PutProperty("volume", volume, ValueTypeString);
                }

                // For example, warning {1, 3} adds "warnings":[{"code":"1"},{"code":"3"}], and an
                // empty array writes "warnings":[].
                if (warning != null)
                {
                    json.PutName("warnings");
                    json.StartArray();
                    for (int i = 0; i < warning.Length; i++)
                    {
                        json.StartObject();
                        json.PutProperty("code", warning[i].ToString(), ValueTypeString);
                        json.EndObject();
                    }
                    json.EndArray();

                }
                json.EndObject();
                // Flush completes the writer so that OutputData holds the whole text.
                json.Flush();

            }

            // json is null here only when the payload failed to parse, which leaves the empty
            // default.
            if (json != null)
            {
                resultString = json.OutputData;
            }


            return resultString;
        }

        /// <summary>
        /// Builds a failure response with result "0", the optional error text and the code as a
        /// string. For example, op "BKVM" with code 8 gives
        /// {"command":"response","op":"BKVM","result":"0","errorcode":"8"}. JsonResultHasError
        /// reverses this.
        /// </summary>
        public static string PrepareErrorToSend(string operation, int errorCode, string errorMessage = null)
         {
            JSON json = JSONManager.InitializeJSON();
            json.StartObject();
            json.PutProperty("command", "response", ValueTypeString);
            json.PutProperty("op", operation, ValueTypeString);
            json.PutProperty("result", "0", ValueTypeString);

            if (errorMessage != null)
            {
                json.PutProperty("error", errorMessage, ValueTypeString);
            }
            json.PutProperty("errorcode", errorCode.ToString(), ValueTypeString);
            json.EndObject();
            json.Flush();


            return json.OutputData;
        }


        /// <summary>
        /// Returns true when the reply must be treated as failed: null or blank text, text that
        /// does not parse, result "0", or an exception. Returns false when result is missing or is
        /// anything other than "0". For example, {"result":"0","error":"x","errorcode":"13"} gives
        /// true, 13 and "x", while {"result":"1"} gives false.
        /// </summary>
        public static bool JsonResultHasError(string jsonResult, out int errorCode, out string errorMessage)
        {
            errorCode = 0;
            errorMessage = null;

            // Blank input counts as a failure, but with errorCode 0 and no message.
            if (string.IsNullOrWhiteSpace(jsonResult) )
            {
                return true;
            }
                
              
            try
            {
               

               JSON Json =  JSONManager.ParseJSONFromString(jsonResult, false);
               if(Json != null)
               { 
                if (Json.TryXPath("$.result"))
                {

                    if(Json.XText=="0")
                    {
                            if (Json.TryXPath("$.error"))
                            {
                                errorMessage = Json.XText;
                            }

                            if (Json.TryXPath("$.errorcode"))
                            {
                                // TryParse sets errorCode to 0 when the text is not a number, such
                                // as "abc".
                                int.TryParse(Json.XText,out errorCode);
                            }
                            return true;
                      

                    }
                   else
                    {
                        return false;
                    }

                }
                else
                {
                    // A reply with no result field is treated as success.
                    return false;
                }
                }
                else
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                // Any exception is passed to GlobalFuntions.WriteError with OPFAILED and reported
                // as a failure.
                GlobalFuntions.WriteError(ErrorCodes.OPFAILED.ToString(), "JsonResultHasError: invalid jsonResult. EX: " + e.Message);
                return true;
            }
        }

      

        /// <summary>
        /// An abort reply has result "0" and aborted "1" but no errorcode, so JsonResultHasError
        /// reports it as a failure with errorCode 0; only the "aborted" field sets it apart.
        /// </summary>
        public static string PrepareAbortedByUser(string operation)
        {
            JSON json= InitializeJSON();
            json.StartObject();
            json.PutProperty("command", "response", ValueTypeString);
            json.PutProperty("op", operation, ValueTypeString);
            json.PutProperty("result", "0", ValueTypeString);
            json.PutProperty("aborted", "1", ValueTypeString);
            json.EndObject();
            json.Flush();

            return json.OutputData;
        }

        /// <summary>
        /// Builds an INFOSTATUS message and returns null when operation is null. For example,
        /// status 13 with vm "101" gives "status":"13","vm":"101"; node, vm and diskpath appear
        /// only when non-null.
        /// </summary>
        public static string PrepareToSendStatus(string operation, string node, string virtualmachine, string diskpath, int status)
        {
            string resultString = null;

            if (operation != null)
            {
                JSON json= InitializeJSON();
                json.StartObject();
                json.PutProperty("command", Operation.INFOSTATUS, ValueTypeString);

                if (operation != null)
                {
                    json.PutProperty("op", operation, ValueTypeString);

                }
                json.PutProperty("status", status.ToString(), ValueTypeString);

                if (node != null)
                {
                    json.PutProperty("node", node, ValueTypeString);

                }
                if (virtualmachine != null)
                {
                    json.PutProperty("vm", virtualmachine, ValueTypeString);

                }
                if (diskpath != null)
                {
                    json.PutProperty("diskpath", diskpath, ValueTypeString);
                }
                json.EndObject();
                json.Flush();

                resultString = json.OutputData;

            }

            return resultString;
        }

        /// <summary>
        /// Builds a PROGOP progress message; op and status are always written, and the other fields
        /// only when supplied.
        /// </summary>
        public static string PrepareToSendProgress(string operation, string node, string virtualmachine, string diskpath, int status, double? progress = null, Int64? ByteSended = null, Int64? ByteToSend = null)
        {
            string resultString = null;

            if (operation != null)
            {
                JSON json= InitializeJSON();
                json.StartObject();
                json.PutProperty("command", Operation.PROGOP, ValueTypeString);


                json.PutProperty("op", operation, ValueTypeString);
                json.PutProperty("status", status.ToString(), ValueTypeString);

                if (node != null)
                {
                    json.PutProperty("node", node, ValueTypeString);

                }
                if (virtualmachine != null)
                {
                    json.PutProperty("vm", virtualmachine, ValueTypeString);

                }
                if (diskpath != null)
                {
                    json.PutProperty("diskpath", diskpath, ValueTypeString);
                }
                if (progress != null)
                {
                    // The progress value is cast to float and formatted with "0", which rounds it
                    // to a whole number: 42.6 becomes "43" and 99.4 becomes "99".
                    float f = (float)progress;
                    json.PutProperty("progress", f.ToString("0"), ValueTypeString);
                }
                if (ByteSended != null)
                {
                    // ToString on a nullable that holds a value gives its plain decimal text, such
                    // as "1048576".
                    json.PutProperty("bytesended", ByteSended.ToString(), ValueTypeString);

                }
                if (ByteToSend != null)
                {
                    json.PutProperty("bytetosend", ByteToSend.ToString(), ValueTypeString);
                }

                json.EndObject();
                json.Flush();
                resultString = json.OutputData;
            }

            return resultString;
        }

     

        /// <summary>
        /// DOWNOK message for a finished transfer. Unlike responses it has no op or result field,
        /// and fileSize is sent as a string.
        /// </summary>
        public static string PrepareToSendDownloadedComplete(string destFileName, string sourceFileName, long fileSize)
        {

            JSON json= InitializeJSON();
            json.StartObject();
            json.PutProperty("command", Operation.DOWNOK, ValueTypeString);
            json.PutProperty("destFileName", destFileName, ValueTypeString);
            json.PutProperty("sourceFileName", sourceFileName, ValueTypeString);
            json.PutProperty("fileSize", fileSize.ToString(), ValueTypeString);
            json.EndObject();
            json.Flush();


            return json.OutputData;
        }

        /// <summary>
        /// Same shape as the download message but with command UPLOADOK.
        /// </summary>
        public static string PrepareToSendUploadCompleted(string destFileName, string sourceFileName, long fileSize)
        {

           
            JSON json= InitializeJSON();
            json.StartObject();
            json.PutProperty("command", Operation.UPLOADOK, ValueTypeString);
            json.PutProperty("destFileName", destFileName, ValueTypeString);
            json.PutProperty("sourceFileName", sourceFileName, ValueTypeString);
            json.PutProperty("fileSize", fileSize.ToString(), ValueTypeString);
            json.EndObject();
            json.Flush();


            return json.OutputData;
        }



        /// <summary>
        /// Writes the disk list to FilePath as
        /// {"Disks":[{"name","Type","Format","Config","Path","Size","Used","StorageType"},...]},
        /// where Type comes from DType and Size and Used are strings. Returns true unless an
        /// exception escapes; a null Disks list throws in the loop.
        /// </summary>
        public static Boolean SaveDiskConfiguration(string FilePath, List<VirtualMachieDisk> Disks)
        {

            Boolean result=false;
            Boolean FileExist = File.Exists(FilePath);
            JSON json= InitializeJSON();
            if(json != null)
            {
                // Overwrite plus OutputFile make the writer replace any existing file at FilePath
                // instead of filling OutputData.
                json.Overwrite = true;
                json.OutputFile = FilePath;

                
                json.StartObject();
                json.PutName("Disks");
                json.StartArray();

                foreach (VirtualMachieDisk Vdisk in Disks)
                {
                    json.StartObject();
                   
                    json.PutProperty("name", Vdisk.name, ValueTypeString);
                    json.PutProperty("Type", Vdisk.DType, ValueTypeString);
                    json.PutProperty("Format", Vdisk.format, ValueTypeString);
                    json.PutProperty("Config", Vdisk.config, ValueTypeString);
                    json.PutProperty("Path", Vdisk.path, ValueTypeString);
                    json.PutProperty("Size", Vdisk.size.ToString(), ValueTypeString);
                    json.PutProperty("Used", Vdisk.used.ToString(), ValueTypeString);
                    json.PutProperty("StorageType", Vdisk.StorageType.ToString(), ValueTypeString);
                    
                    json.EndObject();
                }
                json.EndArray();
                json.EndObject();

                json.Parse();

               
                // Flush completes writing the object to the output file.
                json.Flush();
                result = true;
            }

         

            return result;
        }
    }



    /// <summary>
    /// Reads and writes key/value pairs in a Windows INI file through the kernel32 profile string
    /// functions. The characters [, ] and = are escaped as numeric entities so they cannot break
    /// section or entry syntax.
    /// </summary>
    public class IniFile
    {
        /// <summary>
        /// The full INI path used by every read and write call.
        /// </summary>
        public string path;

        /// <summary>
        /// The W entry points with CharSet.Unicode pass strings as UTF-16.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern long WritePrivateProfileStringW(string section, string key, string val, string filePath);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileStringW(string section, string key, string def, StringBuilder retVal, int size, string filePath);


        // EXAMPLE: IniFile INI = new IniFile(@"C:\\Users\\Public\\TestFolder\\Settings.INI", true);
        // (create Unicode INI file from scratch);
        public IniFile(string INIPath, Boolean unicode)
        {
            // Creates the parent directory if needed. When Path.GetDirectoryName returns null, as
            // for a drive root, neither the directory nor the file is touched.
            path = INIPath;
            var dir = Path.GetDirectoryName(path);
            if (dir != null)
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);

                }

                // An existing file is opened for append and closed unchanged. A missing file is
                // created empty with Encoding.Unicode, which writes a UTF-16 byte order mark, and
                // the profile W functions keep writing UTF-16 to a file that starts with that
                // mark.
                if (unicode)
                {

                    StreamWriter writer;
                    if (File.Exists(INIPath))
                    {
                        writer = new StreamWriter(INIPath, true, Encoding.Unicode);
                    }
                    else
                    {
                        writer = new StreamWriter(INIPath, false, Encoding.Unicode);

                    }
                    writer.Close();

                }
            }
        }

        /// <summary>
        /// Escapes the three characters that INI syntax treats specially: "a=[b]" becomes
        /// "a&amp;#61;&amp;#91;b&amp;#93;". An empty string is returned as is.
        /// </summary>
        public string controlSpecialCharToWrite(string value)
        {
            string returnValue = value;
            if (returnValue != "")
            {
                returnValue = returnValue.Replace("[", "&#91;");
                returnValue = returnValue.Replace("]", "&#93;");
                returnValue = returnValue.Replace("=", "&#61;");
            }

            return returnValue;
        }

        /// <summary>
        /// Reverses controlSpecialCharToWrite, so "&amp;#91;x&amp;#93;" becomes "[x]".
        /// </summary>
        public string controlSpecialCharToRead(string value)
        {
            string returnValue = value;
            if (returnValue != "")
            {
                returnValue = returnValue.Replace("&#91;", "[");
                returnValue = returnValue.Replace("&#93;", "]");
                returnValue = returnValue.Replace("&#61;", "=");
            }

            return returnValue;
        }

        string UnicodeToUTF8(string strFrom)
        {
            byte[] bytFrom = System.Text.Encoding.Default.GetBytes(strFrom);
            return System.Text.Encoding.UTF8.GetString(bytFrom);
        }


        /// <summary>
        /// Does nothing when Value is null. Value and Section are escaped and line breaks become
        /// spaces so that each entry stays on one line; for example "a\r\nb" is stored as "a b".
        /// Key is passed unchanged.
        /// </summary>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            if (Value != null)
            {
                Value = controlSpecialCharToWrite(Value);
                Value = Regex.Replace(Value, @"\r\n?|\n", " ");
                Value = Regex.Replace(Value, "=", " ");

                Section = controlSpecialCharToWrite(Section);
                Section = Regex.Replace(Section, @"\r\n?|\n", " ");
                Section = Regex.Replace(Section, "=", " ");


                WritePrivateProfileStringW(Section, Key, Value, this.path);
            }
        }


        /// <summary>
        /// Reads through a 255-character buffer, so longer stored values come back cut short. A
        /// missing entry and an empty one both return defualt, so the two cannot be told apart.
        /// Stored entities are turned back into [, ] and =.
        /// </summary>
        public string IniReadValue(string Section, string Key, string defualt = "")
        {
            Section = controlSpecialCharToRead(Section);
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileStringW(Section, Key, "", temp, 255, this.path);
            string s = temp.ToString();
            if (s != "")
            {
                s = controlSpecialCharToRead(s);
            }
            else
            {
                s = defualt;
            }
            return s;
        }


    }






}

/*
 * Describes one virtual machine disk and fills it from two JSON shapes. FromJson parses a reply
 * string and reads the single object under "data". FromBackupToRestore reads element idx of the
 * "disks" array of an already parsed backup description, including the restore targets. Each field
 * starts as an empty string, 0, or true for _protected, and keeps that value when the JSON lacks
 * it.
 */
using System;
using nsoftware.IPWorks;

namespace RalraVel
{
    public class VirtualMachieDisk
    {
        public string info { get; set; }
        public string volume { get; set; }
        public string name { get; set; }
        public string format { get; set; }
        public string path { get; set; }
        public Int64 size { get; set; }
        public Int64 used { get; set; }

        public Boolean _protected { get; set; }

        public string notes { get; set; }

        public string DType {  get; set; }

        /* e.g.
         *  "scsi0": "Storage_Test:vm-7777-disk-0",
            "efidisk0": "Storage_Test:vm-7777-disk-1,efitype=4m,pre-enrolled-keys=1,size=1M",
            "scsi4": "Storage_Test:vm-7777-cloudinit,media=cdrom",
            "scsihw": "virtio-scsi-single"
         * */
        public string config { get; set; }


        /// <summary>
        /// Restore targets, filled only by FromBackupToRestore.
        /// </summary>
        public string StorageToRestore { get; set; }
        public string PathToRestore { get; set; }  

        public string NewDiskName {  get; set; }

        public string NewDiskSize { get; set; }

        public string StorageType { get; set; }


        public VirtualMachieDisk()
        {
            this.info = string.Empty;
            this.volume = string.Empty;
            this.name = string.Empty;
            this.format = string.Empty;
            this.path = string.Empty;
            this.used = 0;
            this.size = 0;
            this._protected = true;
            this.notes = string.Empty;
            this.DType = string.Empty;
            this.config = string.Empty;
            this.StorageToRestore = string.Empty;
            this.PathToRestore = string.Empty;
            this.NewDiskName = string.Empty;
            this.NewDiskSize = string.Empty;
            this.StorageType = string.Empty;

        }
        /// <summary>
        /// Does nothing if the string does not parse or has no "data" element; info, volume, name,
        /// DType and config are not read here.
        /// </summary>
        public void FromJson(string sjson)
        {

           
            JSON json= JSONManager.ParseJSONFromString(sjson,false);    
          
            if (json != null && json.TryXPath("$.data") )
            {
                if (json.TryXPath("$.data.format"))
                {
                    this.format = json.XText;
                }
                if (json.TryXPath("$.data.path"))
                {
                    this.path = json.XText;
                }
                if (json.TryXPath("$.data.used"))
                {
                    Int64 tryout;
                    // TryParse writes 0 on failure, so a non-numeric "used" such as "" sets 0
                    // instead of keeping the old value; size below behaves the same way.
                    Int64.TryParse(json.XText,out tryout);
                    this.used = tryout;
                }
                if (json.TryXPath("$.data.size"))
                {
                    Int64 tryout = 0;
                    Int64.TryParse(json.XText, out tryout);
                    this.size = tryout;
                }
                
                if(json.TryXPath("$.data.notes"))
                {
                    this.notes = json.XText;
                }

                if (json.TryXPath("$.data.StorageType"))
                {
                    this.StorageType = json.XText;
                }

            }
            
        }

        /// <summary>
        /// Reads $.disks[idx], where the key for DType is "disktype". Does nothing when json is
        /// null or idx is past the end. size and used are not read, so they stay 0 on a fresh
        /// object.
        /// </summary>
        public void FromBackupToRestore(JSON json, int idx)
        {
            if (json != null && json.TryXPath("$.disks[" + idx + "]" ))
            {
                if (json.TryXPath("$.disks[" + idx + "].info"))
                {
                    this.info = json.XText;
                }
              
                if (json.TryXPath("$.disks[" + idx + "].format"))
                {
                    this.format = json.XText;
                }
                if (json.TryXPath("$.disks[" + idx + "].name"))
                {
                    this.name = json.XText;
                }
                if (json.TryXPath("$.disks[" + idx + "].disktype"))
                {
                    this.DType = json.XText;
                }
                if (json.TryXPath("$.disks[" + idx + "].StorageToRestore"))
                {
                    this.StorageToRestore = json.XText;
                }
                if (json.TryXPath("$.disks[" + idx + "].PathToRestore"))
                {
                    this.PathToRestore = json.XText;
                }
                if (json.TryXPath("$.disks[" + idx + "].path"))
                {
                    this.path = json.XText;
                }

                if (json.TryXPath("$.disks[" + idx + "].StorageType"))
                {
                    this.StorageType = json.XText;
                }

            }

        }




    }
}

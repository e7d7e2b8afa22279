/*
 * Defines plain data types: DeviceInfo describes one storage device and compares by value, and
 * StatusChangedEventArgs carries a status code and an active flag to event handlers.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace CloudStorage
{
    sealed class DeviceInfo
    {
        public int Index;
        public string Path;
        public string Location;
        public bool IsRemovable;
        public string Model;
        public string Vendor;
        public string SerialNumber;
        public long Capacity;
        public DeviceInfo (int index, string path, string location, bool isRemovable, string model, string vendor, string serialNumber, long capacity)
        {
            Index = index;
            Path = path;
            Location = location;
            IsRemovable = isRemovable;
            Model = model;
            Vendor = vendor;
            SerialNumber = serialNumber;
            Capacity = capacity;
        }
        /// <summary>
        /// Puts the index and model first, then the vendor, serial number and location in
        /// parentheses with no space before them, e.g. "0: Disk(Acme, s/n: 42, usb)".
        /// </summary>
        public override string ToString() => Index + ": " + Model + "(" + Vendor + ", s/n: " + SerialNumber + ", " + Location + ")";
        /// <summary>
        /// Two devices are equal when every field except Capacity matches, so the same device
        /// reported with a different size still counts as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            DeviceInfo other = obj as DeviceInfo;
            if (other == null)
            {
                return false;
            }
            return Index == other.Index && Path == other.Path && Location == other.Location && IsRemovable == other.IsRemovable &&
                   Model == other.Model && Vendor == other.Vendor && SerialNumber == other.SerialNumber;
        }
        /// <summary>
        /// XORs the hashes of exactly the fields Equals compares, leaving out Capacity, so equal
        /// devices get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return Index.GetHashCode() ^ Path.GetHashCode() ^ Location.GetHashCode() ^ IsRemovable.GetHashCode() ^ Model.GetHashCode() ^ Vendor.GetHashCode() ^ SerialNumber.GetHashCode();
        }
    }
    sealed class StatusChangedEventArgs : EventArgs
    {
        public int Code;
        public bool IsActive;
    }
}

/*
 * Key/value pair of strings; both start empty rather than null.
 */
namespace RalraVel
{
    public class DiskInfoToRestore
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public DiskInfoToRestore()
        {
            Key = string.Empty;
            Value = string.Empty;
        }
    }
}

/*
 * Plain snapshot record with no constructor, so its strings start null and its integers zero.
 */
namespace RalraVel
{
    public class Snapshot
    {
        public string Description {  get; set; }
        public string Name { get; set; }
        public int SnapTime { get; set; }
        public int VmState { get; set; }
        public string Parent { get; set; }
    }
}

/*
 * Internal holder for release, repoid and version strings, each set to empty rather than null.
 */
namespace RalraVel
{
    internal class ServerVersion
    {
        public string release { get; set; }
        public string repoid { get; set; }
        public string version { get; set; }
        public ServerVersion()
        {
            release = "";
            repoid = "";
            version= "";
        }
    }
}

// Stand-in for the commercial nsoftware.IPWorksIPC library: RalraVel only imports the namespace
// (`using nsoftware.IPWorksIPC;`) and uses none of its types; its pipe is System.IO.Pipes.
namespace nsoftware.IPWorksIPC
{
}

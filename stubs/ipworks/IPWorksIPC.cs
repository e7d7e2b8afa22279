// Stand-in for the outside namespace nsoftware.IPWorksIPC: RalraVel only imports the namespace
// (`using nsoftware.IPWorksIPC;`) and uses none of its types; its pipe is System.IO.Pipes.
namespace nsoftware.IPWorksIPC
{
}

/*
 * An RPC-capable PurrNet NetworkModule that adds no behavior: received RPCs go straight to the
 * base class, and Preserve keeps the type from being stripped.
 */
using PurrNet;
using PurrNet.Packing;

[UnityEngine.Scripting.Preserve]
public class TestNetworkModule : NetworkModule
{
    public TestNetworkModule()
    {
    }

    [UnityEngine.Scripting.PreserveAttribute]
    public void __TestNetworkModule_CodeGen_Initialize(string parent)
    {
    }

    public override void OnReceivedRpc(int id, BitPacker stream, ChildRPCPacket packet, RPCInfo info, bool asServer)
    {
        base.OnReceivedRpc(id, stream, packet, info, asServer);
    }
}

/*
 * Carries one RPC's method name, view ID, message bytes and sender in internal fields that only
 * the internal constructor sets.
 */
namespace NetworkLib
{
    public class MyRPCBufferParams
    {
        internal string methodName;
        internal int ViewID;
        internal byte[] msg;
        internal INetworkPlayer sender;

        internal MyRPCBufferParams(string methodName, int ViewID, byte[] msg, INetworkPlayer sender)
        {
            this.methodName = methodName;
            this.ViewID = ViewID;
            this.msg = msg;
            this.sender = sender;
        }
    }
}

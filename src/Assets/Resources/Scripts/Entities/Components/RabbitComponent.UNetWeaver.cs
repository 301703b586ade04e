/*
 * Routes CmdServerRespawn across the network. The static constructor registers
 * InvokeCmdCmdServerRespawn under kCmdCmdServerRespawn. CallCmdServerRespawn writes a Command
 * message holding that key and this object's netId, so the receiving side can find both the object
 * and the handler. Both sides must use the same key.
 */
using UnityEngine;
using UnityEngine.Networking;

// UNet weaver output for RabbitComponent: the client's call of CmdServerRespawn and the server's invoker.
public partial class RabbitComponent
{
    private static int kCmdCmdServerRespawn = 1890142082;

    static RabbitComponent()
    {
        RegisterCommandDelegate(typeof(RabbitComponent), kCmdCmdServerRespawn, InvokeCmdCmdServerRespawn);
    }

    protected static void InvokeCmdCmdServerRespawn(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdServerRespawn called on client.");
            return;
        }
        ((RabbitComponent)obj).CmdServerRespawn();
    }

    public void CallCmdServerRespawn()
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdServerRespawn called on server.");
            return;
        }
        // A host is client and server at once, so it runs the command directly without sending a
        // message.
        if (isServer)
        {
            CmdServerRespawn();
            return;
        }
        var writer = new NetworkWriter();
        writer.StartMessage(MsgType.Command);
        writer.WritePackedUInt32((uint)kCmdCmdServerRespawn);
        writer.Write(netId);
        SendCommandInternal(writer, 0, "CmdServerRespawn");
    }
}

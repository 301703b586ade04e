using UnityEngine;
using UnityEngine.Networking;

// UNet weaver output for MovementComponent: the client's call of CmdSetCurrentLandingStruct and the server's invoker.
public partial class MovementComponent
{
    private static int kCmdCmdSetCurrentLandingStruct = -1484848590;

    static MovementComponent()
    {
        RegisterCommandDelegate(typeof(MovementComponent), kCmdCmdSetCurrentLandingStruct, InvokeCmdCmdSetCurrentLandingStruct);
    }

    protected static void InvokeCmdCmdSetCurrentLandingStruct(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSetCurrentLandingStruct called on client.");
            return;
        }
        var moveLandingStruct = new MoveLandingStruct { position = reader.ReadVector2(), tileObjectId = reader.ReadString() };
        ((MovementComponent)obj).CmdSetCurrentLandingStruct(moveLandingStruct);
    }

    public void CallCmdSetCurrentLandingStruct(MoveLandingStruct moveLandingStruct)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSetCurrentLandingStruct called on server.");
            return;
        }
        if (isServer)
        {
            CmdSetCurrentLandingStruct(moveLandingStruct);
            return;
        }
        var writer = new NetworkWriter();
        writer.StartMessage(MsgType.Command);
        writer.WritePackedUInt32((uint)kCmdCmdSetCurrentLandingStruct);
        writer.Write(netId);
        writer.Write(moveLandingStruct.position);
        writer.Write(moveLandingStruct.tileObjectId);
        SendCommandInternal(writer, GetNetworkChannel(), "CmdSetCurrentLandingStruct");
    }
}

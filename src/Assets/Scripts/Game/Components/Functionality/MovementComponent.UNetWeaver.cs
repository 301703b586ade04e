/*
 * Carries MovementComponent's two synchronized structs, the current landing and the current
 * operation, between server and clients. The static constructor registers one invoker per command
 * id. On a client, Call* either runs the command directly (on a server that is also a client) or
 * sends it, and Invoke* reads it back on the server. The property setters run the change hook
 * locally when a local client is active, then mark dirty bit 1 (landing) or 2 (operation).
 * OnSerialize writes the dirty structs, and OnDeserialize passes them to the same hooks. Every
 * writer and its reader must keep the same field order.
 */
using UnityEngine;
using BravoNo;
using UnityEngine.Networking;

// UNet weaver output for MovementComponent: its two commands (the client's calls and the server's invokers), the
// setters of its SyncVars (on a host they call the hook, as the weaver's do) and their serialization, which
// calls the hooks on the clients.
public partial class MovementComponent
{
    /// <summary>
    /// The ids under which each command is registered and sent. The sender writes the id as a
    /// packed uint and the receiver looks up the invoker by it, so both ends must hold the same
    /// value.
    /// </summary>
    private static int kCmdCmdSetCurrentLandingStruct = -1484848590;
    private static int kCmdCmdSetCurrentOperationStruct = 1004412930;

    static MovementComponent()
    {
        RegisterCommandDelegate(typeof(MovementComponent), kCmdCmdSetCurrentLandingStruct, InvokeCmdCmdSetCurrentLandingStruct);
        RegisterCommandDelegate(typeof(MovementComponent), kCmdCmdSetCurrentOperationStruct, InvokeCmdCmdSetCurrentOperationStruct);
    }

    public MoveLandingStruct Network_currentLandingStruct
    {
        get { return _currentLandingStruct; }
        set
        {
            // The guard stops the hook from running again if it sets this property itself. The
            // hook runs before SetSyncVar, so the field it sees still holds the old value.
            if (NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                OnCurrentLandingStructChanged(value);
                syncVarHookGuard = false;
            }
            // Bit 1 is the landing's dirty bit. OnSerialize and OnDeserialize test the same bit.
            SetSyncVar(value, ref _currentLandingStruct, 1u);
        }
    }

    public MoveOperationStruct Network_currentOperationStruct
    {
        get { return _currentOperationStruct; }
        set
        {
            if (NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                OnCurrentOperationStructChanged(value);
                syncVarHookGuard = false;
            }
            SetSyncVar(value, ref _currentOperationStruct, 2u);
        }
    }

    /// <summary>
    /// Refuses to run anywhere but on an active server, and reads the argument in the order the
    /// Call method wrote it.
    /// </summary>
    protected static void InvokeCmdCmdSetCurrentLandingStruct(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSetCurrentLandingStruct called on client.");
            return;
        }
        ((MovementComponent)obj).CmdSetCurrentLandingStruct(ReadLanding(reader));
    }

    protected static void InvokeCmdCmdSetCurrentOperationStruct(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSetCurrentOperationStruct called on client.");
            return;
        }
        ((MovementComponent)obj).CmdSetCurrentOperationStruct(ReadOperation(reader));
    }

    public void CallCmdSetCurrentLandingStruct(MoveLandingStruct moveLandingStruct)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSetCurrentLandingStruct called on server.");
            return;
        }
        // A server that is also a client runs the command directly, without a message.
        if (isServer)
        {
            CmdSetCurrentLandingStruct(moveLandingStruct);
            return;
        }
        // The message layout: the Command message type, the packed command id, the netId, then the
        // struct's fields.
        var writer = new NetworkWriter();
        writer.StartMessage(MsgType.Command);
        writer.WritePackedUInt32((uint)kCmdCmdSetCurrentLandingStruct);
        writer.Write(netId);
        WriteLanding(writer, moveLandingStruct);
        SendCommandInternal(writer, GetNetworkChannel(), "CmdSetCurrentLandingStruct");
    }

    public void CallCmdSetCurrentOperationStruct(MoveOperationStruct moveOperationStruct)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSetCurrentOperationStruct called on server.");
            return;
        }
        if (isServer)
        {
            CmdSetCurrentOperationStruct(moveOperationStruct);
            return;
        }
        var writer = new NetworkWriter();
        writer.StartMessage(MsgType.Command);
        writer.WritePackedUInt32((uint)kCmdCmdSetCurrentOperationStruct);
        writer.Write(netId);
        WriteOperation(writer, moveOperationStruct);
        SendCommandInternal(writer, GetNetworkChannel(), "CmdSetCurrentOperationStruct");
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        // The base class writes first, and OnDeserialize reads the base first in the same way.
        bool wroteBase = base.OnSerialize(writer, forceAll);
        // The full state holds both structs with no dirty mask before them, as the initialState
        // branch of OnDeserialize expects.
        if (forceAll)
        {
            WriteLanding(writer, _currentLandingStruct);
            WriteOperation(writer, _currentOperationStruct);
            return true;
        }
        // The mask comes first. For example, bits 3 write both structs, and bits 2 write only the
        // operation; true is returned when anything was written.
        writer.WritePackedUInt32(syncVarDirtyBits);
        if ((syncVarDirtyBits & 1u) != 0) WriteLanding(writer, _currentLandingStruct);
        if ((syncVarDirtyBits & 2u) != 0) WriteOperation(writer, _currentOperationStruct);
        return syncVarDirtyBits != 0 || wroteBase;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        // The initial state is assigned straight to the fields without hooks. Later updates are
        // not stored here; the hooks receive the new values.
        base.OnDeserialize(reader, initialState);
        if (initialState)
        {
            _currentLandingStruct = ReadLanding(reader);
            _currentOperationStruct = ReadOperation(reader);
            return;
        }
        uint dirtyBits = reader.ReadPackedUInt32();
        if ((dirtyBits & 1u) != 0) OnCurrentLandingStructChanged(ReadLanding(reader));
        if ((dirtyBits & 2u) != 0) OnCurrentOperationStructChanged(ReadOperation(reader));
    }

    // The weaver's writers and readers of the structs: their fields in order (enums as packed integers).
    static void WriteLanding(NetworkWriter writer, MoveLandingStruct value)
    {
        // The position, then the tile object id; ReadLanding reads them in this same order.
        writer.Write(value.position);
        writer.Write(value.tileObjectId);
    }

    static MoveLandingStruct ReadLanding(NetworkReader reader)
    {
        return new MoveLandingStruct { position = reader.ReadVector2(), tileObjectId = reader.ReadString() };
    }

    static void WriteEaser(NetworkWriter writer, EaserStruct value)
    {
        writer.Write(value.tickDuration);
        writer.Write(value.elapsed);
        // The ease function is written as a packed uint, and ReadEaser casts it back.
        writer.WritePackedUInt32((uint)value.easeFunction);
    }

    static EaserStruct ReadEaser(NetworkReader reader)
    {
        return new EaserStruct { tickDuration = reader.ReadSingle(), elapsed = reader.ReadSingle(), easeFunction = (EaseFunction)reader.ReadPackedUInt32() };
    }

    /// <summary>
    /// The type, the direction, three easers and two landings, in this order. ReadOperation must
    /// read them in exactly the same order.
    /// </summary>
    static void WriteOperation(NetworkWriter writer, MoveOperationStruct value)
    {
        writer.WritePackedUInt32((uint)value.type);
        writer.WritePackedUInt32((uint)value.tileDirection);
        WriteEaser(writer, value.positionEaser);
        WriteEaser(writer, value.displayEaser);
        WriteEaser(writer, value.scaleEaser);
        WriteLanding(writer, value.projectedLanding);
        WriteLanding(writer, value.currentLanding);
    }

    static MoveOperationStruct ReadOperation(NetworkReader reader)
    {
        return new MoveOperationStruct
        {
            type = (MoveOperation.Type)reader.ReadPackedUInt32(),
            tileDirection = (Direction)reader.ReadPackedUInt32(),
            positionEaser = ReadEaser(reader),
            displayEaser = ReadEaser(reader),
            scaleEaser = ReadEaser(reader),
            projectedLanding = ReadLanding(reader),
            currentLanding = ReadLanding(reader),
        };
    }
}

/*
 * Keeps two LevelEntity fields, the tile object's JSON and a connection id, in sync over UNet. The
 * Network* setters mark a field dirty. OnSerialize writes either every field or only the dirty
 * ones, and OnDeserialize reads them back in the same order.
 */
using UnityEngine.Networking;

// UNet weaver output for LevelEntity: its SyncVar setters and their serialization.
public partial class LevelEntity
{
    public string NetworkjsonTileObject
    {
        get { return jsonTileObject; }
        // Bit 1u stands for jsonTileObject and bit 2u for connectionId, and the reader and writer
        // rely on the same bits.
        set { SetSyncVar(value, ref jsonTileObject, 1u); }
    }

    public int NetworkconnectionId
    {
        get { return connectionId; }
        set { SetSyncVar(value, ref connectionId, 2u); }
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        if (forceAll)
        {
            writer.Write(jsonTileObject);
            writer.WritePackedUInt32((uint)connectionId);
            return true;
        }
        // The dirty bits are written first so the reader knows which fields follow; for example,
        // 2u alone means only connectionId is sent.
        writer.WritePackedUInt32(syncVarDirtyBits);
        if ((syncVarDirtyBits & 1u) != 0) writer.Write(jsonTileObject);
        if ((syncVarDirtyBits & 2u) != 0) writer.WritePackedUInt32((uint)connectionId);
        return syncVarDirtyBits != 0;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            jsonTileObject = reader.ReadString();
            connectionId = (int)reader.ReadPackedUInt32();
            return;
        }
        uint dirtyBits = reader.ReadPackedUInt32();
        if ((dirtyBits & 1u) != 0) jsonTileObject = reader.ReadString();
        if ((dirtyBits & 2u) != 0) connectionId = (int)reader.ReadPackedUInt32();
    }
}

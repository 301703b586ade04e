// Stand-in for Unity's UNet NetworkTransform: the server sends the object's position and rotation when they change
// (at the send interval); a client that has authority over it (its local player with localPlayerAuthority) sends
// its own moves to the server instead, and other clients take the server's values as they come (no interpolation).
namespace UnityEngine.Networking
{
	public class NetworkTransform : NetworkBehaviour
	{
		[SerializeField] float m_SendInterval = 0.1f;
		[System.NonSerialized] Vector3 _sentPosition;
		[System.NonSerialized] Quaternion _sentRotation;
		[System.NonSerialized] float _lastClientSend;

		public override int GetNetworkChannel() => 1;
		public override float GetNetworkSendInterval() => m_SendInterval;

		public override bool OnSerialize(NetworkWriter writer, bool initialState)
		{
			if (!initialState)
			{
				writer.WritePackedUInt32(syncVarDirtyBits == 0 ? 0u : 1u);
				if (syncVarDirtyBits == 0)
					return false;
			}
			writer.Write(transform.position);
			writer.Write(transform.rotation);
			return true;
		}

		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
			if (!initialState && reader.ReadPackedUInt32() == 0)
				return;
			var position = reader.ReadVector3();
			var rotation = reader.ReadQuaternion();
			if (isServer || hasAuthority)
				return;
			transform.position = position;
			transform.rotation = rotation;
		}

		bool Moved()
		{
			var rotation = transform.rotation;
			bool moved = transform.position != _sentPosition || !rotation.Equals(_sentRotation);
			_sentPosition = transform.position;
			_sentRotation = rotation;
			return moved;
		}

		internal override void NetworkUpdate()
		{
			if (isServer)
			{
				if (Moved())
					SetDirtyBit(1);
			}
			else if (hasAuthority && Time.time - _lastClientSend >= m_SendInterval && Moved() && ClientScene.readyConnection != null)
			{
				_lastClientSend = Time.time;
				var writer = new NetworkWriter();
				writer.StartMessage(MsgType.LocalPlayerTransform);
				writer.Write(netId);
				writer.Write(transform.position);
				writer.Write(transform.rotation);
				writer.FinishMessage();
				ClientScene.readyConnection.SendWriter(writer, GetNetworkChannel());
			}
		}

		// Server: a move from the client that owns the object.
		internal static void OnClientMoved(NetworkMessage msg)
		{
			var netId = msg.reader.ReadPackedUInt32();
			if (!NetworkServer.s_objects.TryGetValue(netId, out var identity) || identity == null || identity._connectionToClient != msg.conn)
				return;
			identity.transform.position = msg.reader.ReadVector3();
			identity.transform.rotation = msg.reader.ReadQuaternion();
		}
	}
}

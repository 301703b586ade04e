// Stand-in for Unity's UNet ClientScene: the client's ready state, its player requests, its spawn handlers and the
// objects the server spawned for it (on a host these are the server's own objects).
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public static class ClientScene
	{
		internal static readonly Dictionary<uint, NetworkIdentity> s_objects = new Dictionary<uint, NetworkIdentity>();
		static readonly Dictionary<NetworkHash128, (SpawnDelegate spawn, UnSpawnDelegate unspawn)> s_spawnHandlers = new Dictionary<NetworkHash128, (SpawnDelegate, UnSpawnDelegate)>();

		internal static NetworkConnection readyConnection { get; private set; }
		static bool ready;

		public static bool Ready(NetworkConnection conn)
		{
			if (ready)
			{
				Debug.LogError("A connection has already been set as ready. There can only be one.");
				return false;
			}
			if (conn == null)
			{
				Debug.LogError("Ready() called with invalid connection object: conn=null");
				return false;
			}
			ready = conn.isReady = true;
			readyConnection = conn;
			var writer = new NetworkWriter();
			writer.StartMessage(MsgType.Ready);
			writer.FinishMessage();
			return conn.SendWriter(writer, 0);
		}

		public static bool AddPlayer(short playerControllerId)
		{
			if (!ready || readyConnection == null)
			{
				Debug.LogError("Must call AddPlayer() with a connection the first time to become ready.");
				return false;
			}
			// Nothing checks playerControllerId's range in this stub, while Unity rejects a
			// negative id and one above its per-client maximum.
			var writer = new NetworkWriter();
			writer.StartMessage(MsgType.AddPlayer);
			writer.Write(playerControllerId);
			writer.FinishMessage();
			return readyConnection.SendWriter(writer, 0);
		}

		public static void RegisterSpawnHandler(NetworkHash128 assetId, SpawnDelegate spawnHandler, UnSpawnDelegate unspawnHandler)
		{
			if (spawnHandler == null || unspawnHandler == null)
				Debug.LogError("RegisterSpawnHandler custom spawn function null for " + assetId);
			else
				s_spawnHandlers[assetId] = (spawnHandler, unspawnHandler);
		}

		public static void DestroyAllClientObjects()
		{
			foreach (var identity in new List<NetworkIdentity>(s_objects.Values))
			{
				if (identity == null)
					continue;
				// Any object without an unspawn handler is destroyed here, while Unity deactivates
				// scene objects and keeps them.
				if (s_spawnHandlers.TryGetValue(identity.assetId, out var handlers))
					handlers.unspawn(identity.gameObject);
				else
					Object.Destroy(identity.gameObject);
			}
			s_objects.Clear();
		}

		internal static void SetNotReady()
		{
			ready = false;
			if (readyConnection != null)
				readyConnection.isReady = false;
		}

		internal static void Shutdown()
		{
			s_objects.Clear();
			s_spawnHandlers.Clear();
			readyConnection = null;
			ready = false;
		}

		internal static void RegisterSystemHandlers(NetworkClient client)
		{
			client.RegisterHandler(MsgType.ObjectSpawn, OnObjectSpawn);
			client.RegisterHandler(MsgType.ObjectDestroy, OnObjectDestroy);
			client.RegisterHandler(MsgType.Owner, OnOwner);
			client.RegisterHandler(MsgType.UpdateVars, OnUpdateVars);
			client.RegisterHandler(MsgType.NotReady, msg => SetNotReady());
		}

		static void OnObjectSpawn(NetworkMessage msg)
		{
			var reader = msg.reader;
			uint netId = reader.ReadPackedUInt32();
			var assetId = reader.ReadNetworkHash128();
			var position = reader.ReadVector3();
			if (NetworkServer.localClientActive && NetworkServer.s_objects.TryGetValue(netId, out var local) && local != null)
			{
				// A host's client shares the server's object.
				s_objects[netId] = local;
				if (!local._isClient)
				{
					local._isClient = true;
					local.Each(b => b.OnStartClient());
				}
				return;
			}
			if (s_objects.TryGetValue(netId, out var identity) && identity != null)
			{
				identity.Deserialize(reader, true);
				return;
			}
			// Only spawn handlers can create the object in this stub, while Unity first
			// instantiates a prefab registered with ClientScene.RegisterPrefab.
			if (!s_spawnHandlers.TryGetValue(assetId, out var handlers))
			{
				Debug.LogError("Failed to spawn server object, did you forget to add it to the NetworkManager? assetId=" + assetId + " netId=" + netId);
				return;
			}
			var go = handlers.spawn(position, assetId);
			identity = go == null ? null : go.GetComponent<NetworkIdentity>();
			if (identity == null)
			{
				Debug.LogError("Client object spawned for " + assetId + " does not have a NetworkIdentity");
				return;
			}
			if (!go.activeSelf)
				go.SetActive(true);
			go.transform.position = position;
			identity._netId = netId;
			identity._isClient = true;
			s_objects[netId] = identity;
			identity.Deserialize(reader, true);
			identity.Each(b => b.OnStartClient());
		}

		static void OnObjectDestroy(NetworkMessage msg)
		{
			uint netId = msg.reader.ReadPackedUInt32();
			if (!s_objects.TryGetValue(netId, out var identity))
				return;
			s_objects.Remove(netId);
			if (identity == null || identity._isServer)
				return;
			identity.Each(b => b.OnNetworkDestroy());
			if (s_spawnHandlers.TryGetValue(identity.assetId, out var handlers))
				handlers.unspawn(identity.gameObject);
			else
				Object.Destroy(identity.gameObject);
			identity._isClient = identity._isLocalPlayer = identity._hasAuthority = false;
			identity._netId = 0;
		}

		static void OnOwner(NetworkMessage msg)
		{
			uint netId = msg.reader.ReadPackedUInt32();
			short playerControllerId = msg.reader.ReadInt16();
			// An Owner message for an object that has not spawned yet is dropped in this stub,
			// while Unity holds it until that object spawns.
			if (!s_objects.TryGetValue(netId, out var identity) || identity == null)
				return;
			identity._isLocalPlayer = true;
			identity._playerControllerId = playerControllerId;
			identity._hasAuthority |= identity.localPlayerAuthority;
			identity.Each(b => b.OnStartLocalPlayer());
		}

		static void OnUpdateVars(NetworkMessage msg)
		{
			uint netId = msg.reader.ReadPackedUInt32();
			if (s_objects.TryGetValue(netId, out var identity) && identity != null && !identity._isServer)
				identity.Deserialize(msg.reader, false);
		}
	}
}

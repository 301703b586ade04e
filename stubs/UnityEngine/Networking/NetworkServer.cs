// Stand-in for Unity's UNet NetworkServer: listens on TCP 127.0.0.1:port, keeps the connections (the host's local
// client is connection 0, TCP clients 1, 2, ...) and the spawned objects, and carries spawn, destroy, owner,
// SyncVar (UpdateVars) and command messages.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
	public static class NetworkServer
	{
		static readonly List<NetworkConnection> s_connections = new List<NetworkConnection>();
		static readonly Dictionary<short, NetworkMessageDelegate> s_handlers = new Dictionary<short, NetworkMessageDelegate>();
		internal static readonly Dictionary<uint, NetworkIdentity> s_objects = new Dictionary<uint, NetworkIdentity>();
		static TcpListener s_listener;
		static uint s_nextNetId = 1;
		static int s_nextConnectionId = 1;
		internal static int s_maxConnections = int.MaxValue;

		public static bool active { get; private set; }
		public static bool localClientActive { get; private set; }
		public static ReadOnlyCollection<NetworkConnection> connections => s_connections.AsReadOnly();

		public static bool Listen(int serverPort)
		{
			Shutdown();
			try
			{
				// Unity binds all interfaces by default, so unlike Unity only clients on this
				// machine can connect to this listener.
				s_listener = new TcpListener(IPAddress.Loopback, serverPort);
				s_listener.Start();
			}
			catch (SocketException e)
			{
				Debug.LogError("NetworkServer.Listen: cannot listen on port " + serverPort + ": " + e.Message);
				s_listener = null;
				return false;
			}
			active = true;
			RegisterHandler(MsgType.Ready, msg => SetClientReady(msg.conn));
			RegisterHandler(MsgType.Command, OnCommand);
			RegisterHandler(MsgType.LocalPlayerTransform, NetworkTransform.OnClientMoved);
			NetworkLoop.Hook();
			return true;
		}

		public static void Shutdown()
		{
			s_listener?.Stop();
			s_listener = null;
			foreach (var conn in s_connections.ToArray())
				conn.Disconnect();
			s_connections.Clear();
			foreach (var identity in s_objects.Values)
				if (identity != null)
					identity._isServer = false;
			s_objects.Clear();
			s_handlers.Clear();
			active = localClientActive = false;
		}

		public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) => s_handlers[msgType] = handler;

		public static bool SendToAll(short msgType, MessageBase msg)
		{
			bool sent = true;
			foreach (var conn in s_connections.ToArray())
				sent &= conn.Send(msgType, msg);
			return sent;
		}

		public static bool SendToClient(int connectionId, short msgType, MessageBase msg)
		{
			var conn = s_connections.Find(c => c.connectionId == connectionId);
			if (conn != null)
				return conn.Send(msgType, msg);
			Debug.LogError("Failed to send message to connection ID '" + connectionId + "', not found in connection list");
			return false;
		}

		public static GameObject FindLocalObject(NetworkInstanceId netId)
		{
			return s_objects.TryGetValue(netId.Value, out var identity) && identity != null ? identity.gameObject : null;
		}

		#region Objects

		public static void Spawn(GameObject obj)
		{
			var identity = obj == null ? null : obj.GetComponent<NetworkIdentity>();
			if (!active || identity == null)
			{
				Debug.LogError(!active ? "SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server." : "SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj);
				return;
			}
			if (identity._isServer && s_objects.ContainsKey(identity._netId))
				return;
			identity._netId = s_nextNetId++;
			identity._isServer = true;
			identity._hasAuthority = !identity.localPlayerAuthority;
			s_objects[identity._netId] = identity;
			identity.Each(b => b.OnStartServer());
			// In this stub every ready connection gets the spawn, and DestroyObject and Update
			// send in the same way. Unity sends these messages only to the object's observers,
			// which a proximity checker can narrow.
			foreach (var conn in s_connections)
				if (conn.isReady)
					SendSpawn(conn, identity);
		}

		static void SendSpawn(NetworkConnection conn, NetworkIdentity identity)
		{
			var writer = new NetworkWriter();
			writer.StartMessage(MsgType.ObjectSpawn);
			writer.WritePackedUInt32(identity._netId);
			writer.Write(identity.assetId);
			writer.Write(identity.transform.position);
			identity.Serialize(writer, true);
			writer.FinishMessage();
			conn.SendWriter(writer, 0);
		}

		public static void Destroy(GameObject obj)
		{
			var identity = obj == null ? null : obj.GetComponent<NetworkIdentity>();
			if (identity != null)
				DestroyObject(identity, true);
		}

		internal static void DestroyObject(NetworkIdentity identity, bool destroyGameObject)
		{
			if (s_objects.Remove(identity._netId))
			{
				var writer = new NetworkWriter();
				writer.StartMessage(MsgType.ObjectDestroy);
				writer.WritePackedUInt32(identity._netId);
				writer.FinishMessage();
				foreach (var conn in s_connections)
					if (conn.isReady)
						conn.SendWriter(writer, 0);
				if (localClientActive)
				{
					ClientScene.s_objects.Remove(identity._netId);
					identity.Each(b => b.OnNetworkDestroy());
				}
			}
			identity._isServer = false;
			if (destroyGameObject)
				Object.Destroy(identity.gameObject);
		}

		public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
		{
			if (conn.playerControllers.Exists(p => p.playerControllerId == playerControllerId && p.gameObject != null))
			{
				Debug.LogError("AddPlayer: playerControllerId of " + playerControllerId + " already in use.");
				return false;
			}
			return SetPlayer(conn, player, playerControllerId);
		}

		public static bool ReplacePlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId) => SetPlayer(conn, player, playerControllerId);

		// Makes the object the connection's player: spawned if it is not yet, and its client told it owns it.
		static bool SetPlayer(NetworkConnection conn, GameObject player, short playerControllerId)
		{
			var identity = player == null ? null : player.GetComponent<NetworkIdentity>();
			if (identity == null)
			{
				Debug.LogError("AddPlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to " + player);
				return false;
			}
			conn.playerControllers.RemoveAll(p => p.playerControllerId == playerControllerId);
			conn.playerControllers.Add(new PlayerController(player, playerControllerId));
			identity._connectionToClient = conn;
			identity._playerControllerId = playerControllerId;
			Spawn(player);
			var writer = new NetworkWriter();
			writer.StartMessage(MsgType.Owner);
			writer.WritePackedUInt32(identity._netId);
			writer.Write(playerControllerId);
			writer.FinishMessage();
			return conn.SendWriter(writer, 0);
		}

		public static void DestroyPlayersForConnection(NetworkConnection conn)
		{
			foreach (var player in conn.playerControllers)
				if (player.gameObject != null)
					Destroy(player.gameObject);
			conn.playerControllers.Clear();
		}

		// The client gets every spawned object, then the ones spawned later.
		public static void SetClientReady(NetworkConnection conn)
		{
			if (conn.isReady)
				return;
			conn.isReady = true;
			// Unity brackets these spawns with SpawnFinished messages, and this stub sends none.
			foreach (var identity in s_objects.Values)
				if (identity != null)
					SendSpawn(conn, identity);
		}

		public static void SetAllClientsNotReady()
		{
			var writer = new NetworkWriter();
			writer.StartMessage(MsgType.NotReady);
			writer.FinishMessage();
			foreach (var conn in s_connections)
				if (conn.isReady)
				{
					conn.isReady = false;
					conn.SendWriter(writer, 0);
				}
		}

		static void OnCommand(NetworkMessage msg)
		{
			int cmdHash = (int)msg.reader.ReadPackedUInt32();
			uint netId = msg.reader.ReadPackedUInt32();
			if (!s_objects.TryGetValue(netId, out var identity) || identity == null)
				Debug.LogWarning("Instance not found when handling Command message [netId=" + netId + "]");
			else if (identity._connectionToClient != msg.conn)
				Debug.LogWarning("Command for object without authority [netId=" + netId + "]");
			else
				NetworkBehaviour.InvokeCommand(identity, cmdHash, msg.reader);
		}

		#endregion

		#region Pump

		// The host's own client: a pair of in-process connections, id 0 on both sides.
		internal static NetworkConnection AddLocalClient()
		{
			var toClient = new NetworkConnection(0, "localClient");
			var toServer = new NetworkConnection(0, "localServer") { _peer = toClient };
			toClient._peer = toServer;
			s_connections.Insert(0, toClient);
			localClientActive = true;
			toClient.Event(MsgType.Connect);
			toServer.Event(MsgType.Connect);
			return toServer;
		}

		internal static void RemoveLocalClient() => localClientActive = false;

		internal static void Poll()
		{
			while (s_listener != null && s_listener.Pending())
			{
				var socket = s_listener.AcceptSocket();
				if (s_connections.FindAll(c => c._peer == null).Count >= s_maxConnections)
				{
					socket.Close();
					continue;
				}
				socket.NoDelay = true;
				var conn = new NetworkConnection(s_nextConnectionId++, ((IPEndPoint)socket.RemoteEndPoint).Address.ToString()) { _socket = socket };
				s_connections.Add(conn);
				conn.Event(MsgType.Connect);
			}
			foreach (var conn in s_connections)
			{
				conn.Poll();
				conn._due = conn._inbox.Count;
			}
		}

		// Sends the SyncVar changes that are due (to the TCP clients: the host's client shares the objects),
		// then hands this frame's messages to the handlers.
		internal static void Update()
		{
			foreach (var identity in new List<NetworkIdentity>(s_objects.Values))
			{
				if (identity == null)
					continue;
				var behaviours = identity.GetComponents<NetworkBehaviour>();
				bool due = false;
				foreach (var b in behaviours)
				{
					b.NetworkUpdate();
					due |= b._dirtyBits != 0 && Time.time - b._lastSendTime >= b.GetNetworkSendInterval();
				}
				if (!due)
					continue;
				var writer = new NetworkWriter();
				writer.StartMessage(MsgType.UpdateVars);
				writer.WritePackedUInt32(identity._netId);
				identity.Serialize(writer, false);
				writer.FinishMessage();
				foreach (var b in behaviours)
					b.ClearAllDirtyBits();
				foreach (var conn in s_connections)
					if (conn.isReady && conn.connectionId != 0)
						conn.SendWriter(writer, 0);
			}
			foreach (var conn in s_connections.ToArray())
				if (!conn.Deliver(s_handlers))
				{
					s_connections.Remove(conn);
					conn.Disconnect();
					if (conn.connectionId == 0)
						localClientActive = false;
				}
		}

		#endregion
	}
}

// Stand-in for Unity's UNet NetworkManager: starts and stops the server (TCP on networkPort), the host (server plus
// an in-process local client) and the client, routes the connection events to its virtual callbacks, and owns the
// matchmaker component. There is no player prefab: a game spawns its players in OnServerAddPlayer.
using System.Collections.Generic;
using UnityEngine.Networking.Match;

namespace UnityEngine.Networking
{
	public class NetworkManager : MonoBehaviour
	{
		public static NetworkManager singleton;

		[SerializeField] string m_NetworkAddress = "localhost";
		[SerializeField] int m_NetworkPort = 7777;
		[SerializeField] int m_MaxConnections = 4;
		[SerializeField] uint m_MatchSize = 4;
		[SerializeField] bool m_DontDestroyOnLoad = true;
		ConnectionConfig m_ConnectionConfig;

		public NetworkClient client;
		public bool isNetworkActive;
		public NetworkMatch matchMaker;
		public MatchInfo matchInfo;

		public string networkAddress { get => m_NetworkAddress; set => m_NetworkAddress = value; }
		public int networkPort { get => m_NetworkPort; set => m_NetworkPort = value; }
		public int maxConnections { get => m_MaxConnections; set => m_MaxConnections = value; }
		public uint matchSize { get => m_MatchSize; set => m_MatchSize = value; }
		public ConnectionConfig connectionConfig => m_ConnectionConfig ?? (m_ConnectionConfig = new ConnectionConfig());

		void Awake()
		{
			if (m_DontDestroyOnLoad && singleton != null && singleton != this)
			{
				Destroy(gameObject);
				return;
			}
			singleton = this;
			if (m_DontDestroyOnLoad)
				DontDestroyOnLoad(gameObject);
		}

		#region Start and stop

		public virtual NetworkClient StartHost()
		{
			OnStartHost();
			if (!StartServer())
				return null;
			client = new NetworkClient();
			RegisterClientMessages(client);
			client.ConnectLocalServer();
			OnStartClient(client);
			return client;
		}

		public virtual NetworkClient StartHost(MatchInfo info)
		{
			matchInfo = info;
			return StartHost();
		}

		public bool StartServer()
		{
			NetworkServer.s_maxConnections = m_MaxConnections;
			if (!NetworkServer.Listen(m_NetworkPort))
			{
				Debug.LogError("StartServer listen failed.");
				return false;
			}
			NetworkServer.RegisterHandler(MsgType.Connect, msg => OnServerConnect(msg.conn));
			NetworkServer.RegisterHandler(MsgType.Disconnect, msg => OnServerDisconnect(msg.conn));
			NetworkServer.RegisterHandler(MsgType.Ready, msg => OnServerReady(msg.conn));
			NetworkServer.RegisterHandler(MsgType.AddPlayer, msg => OnServerAddPlayer(msg.conn, msg.reader.ReadInt16()));
			isNetworkActive = true;
			OnStartServer();
			return true;
		}

		public NetworkClient StartClient() => StartClient(null);

		public NetworkClient StartClient(MatchInfo info)
		{
			matchInfo = info;
			isNetworkActive = true;
			client = new NetworkClient { _maxAttempts = connectionConfig.MaxConnectionAttempt };
			RegisterClientMessages(client);
			if (info != null)
				client.Connect(info.address, info.port);
			else
				client.Connect(m_NetworkAddress, m_NetworkPort);
			OnStartClient(client);
			return client;
		}

		void RegisterClientMessages(NetworkClient client)
		{
			client.RegisterHandler(MsgType.Connect, msg => OnClientConnect(msg.conn));
			client.RegisterHandler(MsgType.Disconnect, msg => OnClientDisconnect(msg.conn));
			client.RegisterHandler(MsgType.NotReady, msg =>
			{
				ClientScene.SetNotReady();
				OnClientNotReady(msg.conn);
			});
		}

		public void StopHost()
		{
			OnStopHost();
			StopServer();
			StopClient();
		}

		public void StopServer()
		{
			if (!NetworkServer.active)
				return;
			OnStopServer();
			LeaveMatch();
			NetworkServer.Shutdown();
			isNetworkActive = false;
		}

		public void StopClient()
		{
			OnStopClient();
			isNetworkActive = false;
			LeaveMatch();
			ClientScene.DestroyAllClientObjects();
			if (client != null)
			{
				client.Shutdown();
				client = null;
			}
		}

		public bool IsClientConnected() => client != null && client.isConnected;

		public void StartMatchMaker()
		{
			matchMaker = gameObject.AddComponent<NetworkMatch>();
		}

		public void StopMatchMaker()
		{
			LeaveMatch();
			if (matchMaker != null)
			{
				Destroy(matchMaker);
				matchMaker = null;
			}
		}

		void LeaveMatch()
		{
			if (matchInfo != null)
				NetworkMatch.Leave(matchInfo);
			matchInfo = null;
		}

		#endregion

		#region Server callbacks

		public virtual void OnServerConnect(NetworkConnection conn) { }

		public virtual void OnServerDisconnect(NetworkConnection conn)
		{
			NetworkServer.DestroyPlayersForConnection(conn);
			if (conn.lastError != NetworkError.Ok && LogFilter.logError)
				Debug.LogError("ServerDisconnected due to error: " + conn.lastError);
		}

		public virtual void OnServerReady(NetworkConnection conn) => NetworkServer.SetClientReady(conn);

		public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
		{
			// The base method always logs this error in this stub. Unity logs it only when
			// playerPrefab is unset. Otherwise Unity instantiates that prefab and passes it to
			// NetworkServer.AddPlayerForConnection.
			Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object.");
		}

		public virtual void OnServerRemovePlayer(NetworkConnection conn, PlayerController player)
		{
			if (player.gameObject != null)
				NetworkServer.Destroy(player.gameObject);
		}

		public virtual void OnServerError(NetworkConnection conn, int errorCode) { }

		public virtual void OnStartHost() { }
		public virtual void OnStartServer() { }
		public virtual void OnStopServer() { }
		public virtual void OnStopHost() { }

		#endregion

		#region Client callbacks

		public virtual void OnClientConnect(NetworkConnection conn)
		{
			// This stub always requests player 0. Unity has an autoCreatePlayer setting and calls
			// AddPlayer only when that setting is on.
			ClientScene.Ready(conn);
			ClientScene.AddPlayer(0);
		}

		public virtual void OnClientDisconnect(NetworkConnection conn)
		{
			StopClient();
			if (conn.lastError != NetworkError.Ok && LogFilter.logError)
				Debug.LogError("ClientDisconnected due to error: " + conn.lastError);
		}

		public virtual void OnClientError(NetworkConnection conn, int errorCode) { }
		public virtual void OnClientNotReady(NetworkConnection conn) { }
		public virtual void OnStartClient(NetworkClient client) { }
		public virtual void OnStopClient() { }

		#endregion

		#region Matchmaker callbacks

		public virtual void OnMatchCreate(bool success, string extendedInfo, MatchInfo matchInfo)
		{
			if (success)
				StartHost(matchInfo);
		}

		public virtual void OnMatchList(bool success, string extendedInfo, List<MatchInfoSnapshot> matchList) { }

		public virtual void OnMatchJoined(bool success, string extendedInfo, MatchInfo matchInfo)
		{
			if (success)
				StartClient(matchInfo);
		}

		#endregion
	}
}

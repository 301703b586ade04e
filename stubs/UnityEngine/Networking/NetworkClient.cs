// Stand-in for Unity's UNet NetworkClient (a link to a server: the host's in-process local client, or TCP) and the
// frame pump that runs the server and the clients at the start of every engine frame.
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class NetworkClient
	{
		internal static readonly List<NetworkClient> s_clients = new List<NetworkClient>();
		readonly Dictionary<short, NetworkMessageDelegate> _handlers = new Dictionary<short, NetworkMessageDelegate>();
		NetworkConnection _connection;
		Socket _connecting;
		Task _connectTask;
		int _attempts;
		internal int _maxAttempts = 10;
		bool _isLocal;

		public static bool active { get; private set; }
		public NetworkConnection connection => _connection;
		public bool isConnected => _connection != null && _connection.isConnected;
		string _serverIp;
		int _serverPort;

		public NetworkClient()
		{
			s_clients.Add(this);
			ClientScene.RegisterSystemHandlers(this);
			NetworkLoop.Hook();
		}

		// Connects over TCP; the Connect (or, when every attempt failed, the Disconnect) handler runs in a later frame.
		public void Connect(string serverIp, int serverPort)
		{
			active = true;
			_serverIp = serverIp;
			_serverPort = serverPort;
			_connection = new NetworkConnection(1, serverIp);
			_attempts = 0;
			BeginConnect();
		}

		void BeginConnect()
		{
			_attempts++;
			_connecting = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
			_connectTask = _connecting.ConnectAsync(_serverIp, _serverPort);
		}

		internal void ConnectLocalServer()
		{
			active = true;
			_isLocal = true;
			_connection = NetworkServer.AddLocalClient();
		}

		public void RegisterHandler(short msgType, NetworkMessageDelegate handler) => _handlers[msgType] = handler;

		public bool Send(short msgType, MessageBase msg)
		{
			if (!isConnected)
			{
				Debug.LogError("NetworkClient Send when not connected to a server");
				return false;
			}
			return _connection.Send(msgType, msg);
		}

		public void Disconnect()
		{
			_connecting?.Close();
			_connectTask = null;
			_connection?.Disconnect();
		}

		public void Shutdown()
		{
			Disconnect();
			s_clients.Remove(this);
			if (_isLocal)
				NetworkServer.RemoveLocalClient();
			if (s_clients.Count == 0)
			{
				active = false;
				ClientScene.Shutdown();
			}
		}

		internal void Poll()
		{
			if (_connectTask != null && _connectTask.IsCompleted)
			{
				bool ok = _connectTask.Status == TaskStatus.RanToCompletion;
				_connectTask = null;
				if (ok)
				{
					_connection._socket = _connecting;
					_connection.Event(MsgType.Connect);
				}
				else
				{
					_connecting.Close();
					if (_attempts < _maxAttempts)
						BeginConnect();
					else
					{
						_connection.lastError = NetworkError.Timeout;
						_connection.Event(MsgType.Disconnect);
					}
				}
			}
			if (_connection == null)
				return;
			_connection.Poll();
			_connection._due = _connection._inbox.Count;
		}

		internal void Update()
		{
			foreach (var identity in new List<NetworkIdentity>(ClientScene.s_objects.Values))
				if (identity != null && !identity._isServer)
					foreach (var b in identity.GetComponents<NetworkBehaviour>())
						b.NetworkUpdate();
			if (_connection?._peer != null)
				_connection._due = _connection._inbox.Count;   // a host's local client: what its server sent in this pump too
			_connection?.Deliver(_handlers);
		}
	}

	// Runs the network at the start of each frame: what has arrived is read, then the server sends the SyncVar
	// changes that are due and handles its messages, then the clients handle theirs. A message sent during this
	// is handled in the next frame, in process as over TCP, but for what the server sends its host's local client:
	// that client handles it in the same pump, as UNet's LocalClient does after NetworkServer.Update.
	internal static class NetworkLoop
	{
		static bool s_hooked;

		internal static void Hook()
		{
			if (s_hooked)
				return;
			s_hooked = true;
			Engine.earlyUpdate += Pump;
		}

		static void Pump()
		{
			var clients = NetworkClient.s_clients.ToArray();
			NetworkServer.Poll();
			foreach (var client in clients)
				client.Poll();
			if (NetworkServer.active)
				NetworkServer.Update();
			foreach (var client in clients)
				if (NetworkClient.s_clients.Contains(client))
					client.Update();
		}
	}
}

// Stand-in for Unity's UNet NetworkIdentity. Never spawned (offline), an object has netId 0 and every flag false,
// as in Unity. The asset id is the prefab's m_AssetId, or, when that is empty, a hash of the prefab's name: the
// root name of the prefab asset, or of a fresh clone (taken at its Awake, without "(Clone)").
using System;

namespace UnityEngine.Networking
{
	public sealed class NetworkIdentity : MonoBehaviour
	{
		[SerializeField] string m_AssetId;
		[SerializeField] bool m_LocalPlayerAuthority;
		[NonSerialized] internal uint _netId;
		[NonSerialized] internal bool _isServer, _isClient, _isLocalPlayer, _hasAuthority;
		[NonSerialized] internal NetworkConnection _connectionToClient;
		[NonSerialized] internal short _playerControllerId = -1;

		public NetworkInstanceId netId => new NetworkInstanceId(_netId);
		public bool isServer => _isServer && NetworkServer.active;
		public bool isLocalPlayer => _isLocalPlayer;
		public bool hasAuthority => _hasAuthority;
		public bool localPlayerAuthority { get => m_LocalPlayerAuthority; set => m_LocalPlayerAuthority = value; }
		public NetworkConnection connectionToClient => _connectionToClient;
		public short playerControllerId => _playerControllerId;

		public NetworkHash128 assetId
		{
			get
			{
				if (string.IsNullOrEmpty(m_AssetId))
					SetAssetIdFromName();
				return NetworkHash128.Parse(m_AssetId);
			}
		}

		/// <summary>
		/// Unity never derives an asset id from a name; this stub does when m_AssetId is empty.
		/// </summary>
		void SetAssetIdFromName()
		{
			var root = transform;
			while (root.parent != null)
				root = root.parent;
			string name = root.gameObject.name;
			while (name.EndsWith("(Clone)"))
				name = name.Substring(0, name.Length - 7).TrimEnd();
			m_AssetId = NetworkHash128.FromName(name);
		}

		void Awake()
		{
			if (string.IsNullOrEmpty(m_AssetId))
				SetAssetIdFromName();
		}

		void OnDestroy()
		{
			if (isServer)
				NetworkServer.DestroyObject(this, false);
			else if (_isClient && ClientScene.s_objects.TryGetValue(_netId, out var known) && ReferenceEquals(known, this))
				ClientScene.s_objects.Remove(_netId);
		}

		// Calls a network callback on each NetworkBehaviour of the object; an exception is logged and the rest go on.
		internal void Each(Action<NetworkBehaviour> callback)
		{
			foreach (var b in GetComponents<NetworkBehaviour>())
			{
				try
				{
					callback(b);
				}
				catch (Exception e)
				{
					Debug.LogException(e, b);
				}
			}
		}

		// Each behaviour's OnSerialize output as a sized block, so that one behaviour cannot misread another's.
		internal void Serialize(NetworkWriter writer, bool initialState)
		{
			foreach (var b in GetComponents<NetworkBehaviour>())
			{
				var part = new NetworkWriter();
				b.OnSerialize(part, initialState);
				writer.WriteBytesFull(part.ToArray());
			}
		}

		internal void Deserialize(NetworkReader reader, bool initialState)
		{
			foreach (var b in GetComponents<NetworkBehaviour>())
			{
				if (reader.Position >= reader.Length)
					break;
				var part = new NetworkReader(reader.ReadBytesAndSize());
				try
				{
					b.OnDeserialize(part, initialState);
				}
				catch (Exception e)
				{
					Debug.LogException(e, b);
				}
			}
		}
	}
}

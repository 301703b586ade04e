// Stand-in for Unity's UNet NetworkBehaviour, with the protected members that UNet's weaver output calls:
// SyncVar setters mark dirty bits (SetSyncVar/SetDirtyBit) and the server sends the dirty behaviours of an object
// at their send interval, reading them with OnSerialize; a [Command] caller writes its message and hands it to
// SendCommandInternal, and the server runs the CmdDelegate registered for the command's hash.
//   CallCmdX():  var w = new NetworkWriter(); w.StartMessage(MsgType.Command); w.WritePackedUInt32((uint)kCmdX);
//                w.Write(netId); <arguments>; SendCommandInternal(w, channel, "CmdX");
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	[RequireComponent(typeof(NetworkIdentity))]
	public class NetworkBehaviour : MonoBehaviour
	{
		public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

		static readonly Dictionary<int, (Type invokeClass, CmdDelegate invoke)> s_commands = new Dictionary<int, (Type, CmdDelegate)>();
		[NonSerialized] internal uint _dirtyBits;
		[NonSerialized] internal float _lastSendTime;
		[NonSerialized] bool _hookGuard;

		NetworkIdentity identity => GetComponent<NetworkIdentity>();
		public bool isServer => identity != null && identity.isServer;
		public bool isLocalPlayer => identity != null && identity.isLocalPlayer;
		public bool hasAuthority => identity != null && identity.hasAuthority;
		public NetworkInstanceId netId => identity != null ? identity.netId : new NetworkInstanceId(0);

		protected uint syncVarDirtyBits => _dirtyBits;
		protected bool syncVarHookGuard { get => _hookGuard; set => _hookGuard = value; }

		public void SetDirtyBit(uint dirtyBit) => _dirtyBits |= dirtyBit;

		public void ClearAllDirtyBits()
		{
			_lastSendTime = Time.time;
			_dirtyBits = 0;
		}

		protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
		{
			if (EqualityComparer<T>.Default.Equals(value, fieldValue))
				return;
			SetDirtyBit(dirtyBit);
			fieldValue = value;
		}

		protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func) => s_commands[cmdHash] = (invokeClass, func);

		protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
		{
			if (!isLocalPlayer && !hasAuthority)
			{
				Debug.LogWarning("Trying to send command for object without authority.");
				return;
			}
			if (ClientScene.readyConnection == null)
			{
				Debug.LogError("Send command attempted with no client running [client=" + ClientScene.readyConnection + "].");
				return;
			}
			writer.FinishMessage();
			ClientScene.readyConnection.SendWriter(writer, channelId);
		}

		internal static void InvokeCommand(NetworkIdentity target, int cmdHash, NetworkReader reader)
		{
			if (!s_commands.TryGetValue(cmdHash, out var command))
			{
				Debug.LogError("Found no receiver for incoming command [" + cmdHash + "]. Does the script with the function inherit NetworkBehaviour?");
				return;
			}
			foreach (var b in target.GetComponents<NetworkBehaviour>())
				if (command.invokeClass.IsInstanceOfType(b))
				{
					command.invoke(b, reader);
					return;
				}
			Debug.LogError("Found no behaviour for incoming command [" + cmdHash + "] on " + target.name);
		}

		NetworkSettingsAttribute settings => (NetworkSettingsAttribute)Attribute.GetCustomAttribute(GetType(), typeof(NetworkSettingsAttribute), true);
		public virtual int GetNetworkChannel() => settings?.channel ?? 0;
		public virtual float GetNetworkSendInterval() => settings?.sendInterval ?? 0.1f;

		public virtual void OnStartServer() { }
		public virtual void OnStartClient() { }
		public virtual void OnStartLocalPlayer() { }
		public virtual void OnNetworkDestroy() { }

		public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
		{
			if (!initialState)
				writer.WritePackedUInt32(0);
			return false;
		}

		public virtual void OnDeserialize(NetworkReader reader, bool initialState)
		{
			if (!initialState)
				reader.ReadPackedUInt32();
		}

		// Called by the network pump each frame for spawned objects (NetworkTransform follows its transform).
		internal virtual void NetworkUpdate() { }
	}
}

// Stand-in for Unity's UNet small types: NetworkInstanceId, NetworkHash128, MsgType, NetworkMessage, the handler and
// spawn delegates, NetworkError, LogFilter, ConnectionConfig, PlayerController and the UNet attributes.
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine.Networking
{
	[Serializable]
	public struct NetworkInstanceId
	{
		readonly uint _value;

		public NetworkInstanceId(uint value) => _value = value;

		public uint Value => _value;

		public override bool Equals(object obj) => obj is NetworkInstanceId other && other._value == _value;
		public override int GetHashCode() => (int)_value;
		public override string ToString() => _value.ToString();
	}

	// A prefab's asset id: 32 hex digits (Unity keeps the prefab GUID there).
	[Serializable]
	public struct NetworkHash128
	{
		internal ulong _lo, _hi;

		internal NetworkHash128(ulong lo, ulong hi)
		{
			_lo = lo;
			_hi = hi;
		}

		/// <summary>
		/// A shorter or null text is padded on the right with zeros, and digits past the 32nd are
		/// ignored; the first 16 digits become _lo and the next 16 become _hi, so ToString gives
		/// them back in the same order.
		/// </summary>
		public static NetworkHash128 Parse(string text)
		{
			text = (text ?? "").PadRight(32, '0');
			return new NetworkHash128(ulong.Parse(text.Substring(0, 16), NumberStyles.HexNumber), ulong.Parse(text.Substring(16, 16), NumberStyles.HexNumber));
		}

		/// <summary>
		/// Not part of Unity's struct: it turns the name's UTF-8 bytes into an MD5 hash written as
		/// 32 lowercase hex digits, which Parse accepts.
		/// </summary>
		internal static string FromName(string name) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(name))).ToLowerInvariant();

		public override string ToString() => _lo.ToString("x16") + _hi.ToString("x16");
		public override bool Equals(object obj) => obj is NetworkHash128 other && other._lo == _lo && other._hi == _hi;
		public override int GetHashCode() => (_lo ^ _hi).GetHashCode();
	}

	public class MsgType
	{
		public const short ObjectDestroy = 1;
		public const short ObjectSpawn = 3;
		public const short Owner = 4;
		public const short Command = 5;
		public const short LocalPlayerTransform = 6;
		public const short UpdateVars = 8;
		public const short Connect = 32;
		public const short Disconnect = 33;
		public const short Ready = 35;
		public const short NotReady = 36;
		public const short AddPlayer = 37;
	}

	public delegate void NetworkMessageDelegate(NetworkMessage netMsg);
	public delegate GameObject SpawnDelegate(Vector3 position, NetworkHash128 assetId);
	public delegate void UnSpawnDelegate(GameObject spawned);

	public class NetworkMessage
	{
		public short msgType;
		public NetworkConnection conn;
		public NetworkReader reader;

		public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new() => reader.ReadMessage<TMsg>();
	}

	public enum NetworkError
	{
		Ok, Timeout = 6
	}

	public class LogFilter
	{
		public const int Info = 2;
		public const int Error = 4;
		public static int currentLogLevel = Info;
		public static bool logError => currentLogLevel <= Error;
	}

	public class ConnectionConfig
	{
		// Tries of a client's connect before it gives up with a Disconnect (NetworkError.Timeout).
		public byte MaxConnectionAttempt { get; set; } = 10;
	}

	public class PlayerController
	{
		public short playerControllerId = -1;
		public GameObject gameObject;

		internal PlayerController(GameObject go, short playerControllerId)
		{
			gameObject = go;
			this.playerControllerId = playerControllerId;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SyncVarAttribute : Attribute
	{
		public string hook;
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class CommandAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Method)]
	public class ClientAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public class NetworkSettingsAttribute : Attribute
	{
		public int channel;
		public float sendInterval = 0.1f;
	}
}

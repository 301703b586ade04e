// Stand-in for Unity's UNet NetworkConnection: one end of a link, either in process (a host and its local client:
// a frame sent is queued at the other end) or a TCP socket on 127.0.0.1 carrying the message frames back to back.
// Received frames wait in the inbox until the next frame's network pump (NetworkLoop) hands them to the handlers.
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
	public class NetworkConnection : IDisposable
	{
		public int connectionId = -1;
		public string address;
		public bool isReady;
		public NetworkError lastError { get; internal set; }
		public List<PlayerController> playerControllers { get; } = new List<PlayerController>();
		public bool isConnected => _peer != null || _socket != null;

		internal readonly Queue<byte[]> _inbox = new Queue<byte[]>();
		internal int _due;                 // frames in the inbox when this frame's pump began
		internal NetworkConnection _peer;  // the other end of an in-process link
		internal Socket _socket;
		byte[] _received = new byte[4096];
		int _receivedLength;

		internal NetworkConnection(int connectionId, string address)
		{
			this.connectionId = connectionId;
			this.address = address;
		}

		public virtual bool Send(short msgType, MessageBase msg)
		{
			var writer = new NetworkWriter();
			writer.StartMessage(msgType);
			msg.Serialize(writer);
			writer.FinishMessage();
			return SendWriter(writer, 0);
		}

		internal bool SendWriter(NetworkWriter writer, int channelId) => SendBytes(writer.ToArray());

		internal bool SendBytes(byte[] frame)
		{
			if (_peer != null)
			{
				_peer._inbox.Enqueue(frame);
				return true;
			}
			if (_socket == null)
			{
				Debug.LogError("NetworkConnection.Send: connection " + connectionId + " is not connected");
				return false;
			}
			try
			{
				_socket.Send(frame);
				return true;
			}
			catch (SocketException)
			{
				Lost(NetworkError.Timeout);
				return false;
			}
		}

		// A connection event (Connect, Disconnect) for this side's handlers.
		internal void Event(short msgType)
		{
			var writer = new NetworkWriter();
			writer.StartMessage(msgType);
			writer.FinishMessage();
			_inbox.Enqueue(writer.ToArray());
		}

		void Lost(NetworkError error)
		{
			lastError = error;
			isReady = false;
			Close();
			Event(MsgType.Disconnect);
		}

		// Moves the bytes that have arrived on the socket into whole frames in the inbox.
		internal void Poll()
		{
			if (_socket == null)
				return;
			try
			{
				while (_socket.Available > 0)
				{
					if (_receivedLength == _received.Length)
						Array.Resize(ref _received, _received.Length * 2);
					_receivedLength += _socket.Receive(_received, _receivedLength, _received.Length - _receivedLength, SocketFlags.None);
				}
				if (_socket.Poll(0, SelectMode.SelectRead) && _socket.Available == 0)
					Lost(NetworkError.Ok);   // the other side closed
			}
			catch (SocketException)
			{
				Lost(NetworkError.Timeout);
			}
			int start = 0;
			while (_receivedLength - start >= 4)
			{
				int size = 4 + (_received[start] | _received[start + 1] << 8);
				if (_receivedLength - start < size)
					break;
				_inbox.Enqueue(_received.AsSpan(start, size).ToArray());
				start += size;
			}
			Array.Copy(_received, start, _received, 0, _receivedLength - start);
			_receivedLength -= start;
		}

		// Hands the frames due this frame to the handlers; false once a Disconnect was handled.
		internal bool Deliver(Dictionary<short, NetworkMessageDelegate> handlers)
		{
			for (; _due > 0 && _inbox.Count > 0; _due--)
			{
				var reader = new NetworkReader(_inbox.Dequeue());
				reader.ReadUInt16();
				var msg = new NetworkMessage { msgType = reader.ReadInt16(), conn = this, reader = reader };
				if (handlers.TryGetValue(msg.msgType, out var handler))
				{
					try
					{
						handler(msg);
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
				else if (msg.msgType != MsgType.Connect && msg.msgType != MsgType.Disconnect)
					Debug.LogError("Unknown message ID " + msg.msgType + " connId:" + connectionId);
				if (msg.msgType == MsgType.Disconnect)
				{
					_due = 0;
					return false;
				}
			}
			return true;
		}

		void Close()
		{
			_socket?.Close();
			_socket = null;
			if (_peer != null)
			{
				_peer._peer = null;
				_peer.Event(MsgType.Disconnect);
			}
			_peer = null;
		}

		// Closing this side drops what has not been handled yet; the other side sees a Disconnect.
		public void Disconnect()
		{
			Close();
			_inbox.Clear();
			_due = 0;
		}

		public void Dispose() => Disconnect();

		public override string ToString() => "connectionId: " + connectionId + " address: " + address + " isReady: " + isReady;
	}
}

// Stand-in for Unity's UNet NetworkWriter, NetworkReader and MessageBase. Bytes are little-endian; packed integers
// are 7 bits a byte; strings and byte arrays are a packed length and the bytes. A message is
// [ushort payload size][short msgType][payload], as StartMessage/FinishMessage write it.
using System;
using System.Text;

namespace UnityEngine.Networking
{
	public abstract class MessageBase
	{
		public virtual void Deserialize(NetworkReader reader) { }
		public virtual void Serialize(NetworkWriter writer) { }
	}

	public class NetworkWriter
	{
		byte[] _buffer;
		int _pos;

		public NetworkWriter() : this(new byte[64]) { }
		public NetworkWriter(byte[] buffer) => _buffer = buffer;

		public byte[] ToArray() => _buffer.AsSpan(0, _pos).ToArray();
		public void SeekZero() => _pos = 0;

		public void StartMessage(short msgType)
		{
			SeekZero();
			Write((ushort)0);
			Write(msgType);
		}

		public void FinishMessage()
		{
			int size = _pos - 4;
			if (size > ushort.MaxValue)
				throw new InvalidOperationException("NetworkWriter.FinishMessage: message too long (" + size + " bytes)");
			_buffer[0] = (byte)size;
			_buffer[1] = (byte)(size >> 8);
		}

		public void Write(byte value)
		{
			if (_pos == _buffer.Length)
				Array.Resize(ref _buffer, _buffer.Length * 2 + 16);
			_buffer[_pos++] = value;
		}

		void WriteLE(ulong value, int bytes)
		{
			for (int i = 0; i < bytes; i++)
				Write((byte)(value >> (8 * i)));
		}

		public void Write(bool value) => Write((byte)(value ? 1 : 0));
		public void Write(short value) => WriteLE((ushort)value, 2);
		public void Write(ushort value) => WriteLE(value, 2);
		public void Write(float value) => WriteLE(BitConverter.SingleToUInt32Bits(value), 4);

		/// <summary>
		/// Unity uses a different packed format, in which values up to 240 take one byte, so these
		/// bytes do not match real UNet frames.
		/// </summary>
		public void WritePackedUInt32(uint value)
		{
			while (value >= 0x80)
			{
				Write((byte)(value | 0x80));
				value >>= 7;
			}
			Write((byte)value);
		}

		public void Write(byte[] buffer, int count)
		{
			for (int i = 0; i < count; i++)
				Write(buffer[i]);
		}

		public void WriteBytesAndSize(byte[] buffer, int count)
		{
			WritePackedUInt32(buffer == null ? 0u : (uint)count);
			if (buffer != null)
				Write(buffer, count);
		}

		public void WriteBytesFull(byte[] buffer) => WriteBytesAndSize(buffer, buffer == null ? 0 : buffer.Length);

		/// <summary>
		/// Unity writes a string's byte count as a ushort and throws above its maximum string
		/// length. Here the count is packed, and only the frame's ushort size limits it.
		/// </summary>
		public void Write(string value) => WriteBytesFull(Encoding.UTF8.GetBytes(value ?? ""));

		public void Write(Vector2 value)
		{
			Write(value.x);
			Write(value.y);
		}

		public void Write(Vector3 value)
		{
			Write(value.x);
			Write(value.y);
			Write(value.z);
		}

		public void Write(Quaternion value)
		{
			Write(value.x);
			Write(value.y);
			Write(value.z);
			Write(value.w);
		}

		public void Write(NetworkInstanceId value) => WritePackedUInt32(value.Value);
		public void Write(NetworkHash128 value)
		{
			WriteLE(value._lo, 8);
			WriteLE(value._hi, 8);
		}
	}

	public class NetworkReader
	{
		readonly byte[] _buffer;
		int _pos;

		public NetworkReader(byte[] buffer) => _buffer = buffer ?? new byte[0];

		public uint Position => (uint)_pos;
		public int Length => _buffer.Length;

		public byte ReadByte()
		{
			if (_pos >= _buffer.Length)
				throw new IndexOutOfRangeException("NetworkReader: read past the end of the buffer");
			return _buffer[_pos++];
		}

		ulong ReadLE(int bytes)
		{
			ulong value = 0;
			for (int i = 0; i < bytes; i++)
				value |= (ulong)ReadByte() << (8 * i);
			return value;
		}

		public bool ReadBoolean() => ReadByte() != 0;
		public short ReadInt16() => (short)ReadLE(2);
		public ushort ReadUInt16() => (ushort)ReadLE(2);
		public float ReadSingle() => BitConverter.UInt32BitsToSingle((uint)ReadLE(4));

		public uint ReadPackedUInt32()
		{
			uint value = 0;
			for (int shift = 0; ; shift += 7)
			{
				byte b = ReadByte();
				value |= (uint)(b & 0x7f) << shift;
				if (b < 0x80)
					return value;
			}
		}

		public byte[] ReadBytes(int count)
		{
			if (_pos + count > _buffer.Length)
				throw new IndexOutOfRangeException("NetworkReader: read past the end of the buffer");
			var bytes = _buffer.AsSpan(_pos, count).ToArray();
			_pos += count;
			return bytes;
		}

		public byte[] ReadBytesAndSize()
		{
			int count = (int)ReadPackedUInt32();
			return count == 0 ? null : ReadBytes(count);
		}

		public string ReadString() => Encoding.UTF8.GetString(ReadBytesAndSize() ?? new byte[0]);
		public Vector2 ReadVector2() => new Vector2(ReadSingle(), ReadSingle());
		public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
		public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
		public NetworkHash128 ReadNetworkHash128() => new NetworkHash128(ReadLE(8), ReadLE(8));

		public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
		{
			var msg = new TMsg();
			msg.Deserialize(this);
			return msg;
		}
	}
}

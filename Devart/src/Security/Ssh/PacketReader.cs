/*
 * Reads one payload sequentially: each read advances the position, and length fields are checked
 * against the bytes left.
 */
using System;

namespace Devart.Security.Ssh
{
	// Reads a payload in SSH wire format.
	internal class PacketReader
	{
		private readonly byte[] data;

		private int position;

		public PacketReader(byte[] data)
		{
			this.data = data;
		}

		public PacketTypeSsh2 ReadType()
		{
			// Unlike the string and integer reads, this indexes without a check and throws
			// IndexOutOfRangeException past the end.
			return (PacketTypeSsh2)data[position++];
		}

		public byte[] ReadString()
		{
			int length = ReadUInt32();
			// A length with its top bit set parses as negative and is rejected, as is one longer
			// than what remains; 00 00 00 03 followed by abc yields three bytes and advances
			// seven.
			if (length < 0 || length > GetRemainingLength())
			{
				throw new SshException("string length is invalid");
			}
			byte[] value = new byte[length];
			Buffer.BlockCopy(data, position, value, 0, length);
			position += length;
			return value;
		}

		public int ReadUInt32()
		{
			if (GetRemainingLength() < 4)
			{
				throw new SshException("packet is too short");
			}
			int value = SshBinary.ParseInt32(data, position);
			position += 4;
			return value;
		}

		public bool ReadBoolean()
		{
			return data[position++] != 0;
		}

		public byte[] ReadRest()
		{
			byte[] rest = new byte[GetRemainingLength()];
			Buffer.BlockCopy(data, position, rest, 0, rest.Length);
			position = data.Length;
			return rest;
		}

		public int GetRemainingLength()
		{
			return data.Length - position;
		}
	}
}

/*
 * Appends to a MemoryStream; GetBytes copies everything written so far and can be called again as
 * writing continues.
 */
using System.IO;
using System.Text;

namespace Devart.Security.Ssh
{
	// Builds a payload in SSH wire format: bytes, uint32s and length-prefixed strings.
	internal class PacketBuffer : IBooleanWriter
	{
		private readonly MemoryStream stream = new MemoryStream();

		public void WriteType(PacketTypeSsh2 type)
		{
			stream.WriteByte((byte)type);
		}

		public void WriteString(string value)
		{
			// A null string is written as an empty one, with length 0.
			WriteString(Encoding.UTF8.GetBytes(value ?? ""));
		}

		public void WriteString(byte[] data)
		{
			WriteUInt32(data.Length);
			WriteBytes(data);
		}

		public void WriteUInt32(int value)
		{
			SshBinary.WriteInt32ToStream(stream, value);
		}

		public void WriteBytes(byte[] data)
		{
			stream.Write(data, 0, data.Length);
		}

		public byte[] GetBytes()
		{
			return stream.ToArray();
		}

		/// <summary>
		/// An explicit implementation, reachable only through an IBooleanWriter reference; true is
		/// written as 1 and false as 0.
		/// </summary>
		void IBooleanWriter.WriteBoolean(bool value)
		{
			stream.WriteByte((byte)(value ? 1 : 0));
		}
	}
}

using System.IO;
using System.Text;

namespace Devart.Security.Ssh
{
	// Builds a payload in SSH wire format: bytes, uint32s and length-prefixed strings.
	internal class PacketBuffer : IBooleanWriter
	{
		private readonly MemoryStream stream = new MemoryStream();

		public void a(PacketTypeSsh2 type)
		{
			stream.WriteByte((byte)type);
		}

		public void a(string value)
		{
			b(Encoding.UTF8.GetBytes(value ?? ""));
		}

		public void b(byte[] data)
		{
			b(data.Length);
			a(data);
		}

		public void b(int value)
		{
			SshBinary.WriteInt32ToStream(stream, value);
		}

		public void a(byte[] data)
		{
			stream.Write(data, 0, data.Length);
		}

		public byte[] b()
		{
			return stream.ToArray();
		}

		void IBooleanWriter.a(bool value)
		{
			stream.WriteByte((byte)(value ? 1 : 0));
		}
	}
}

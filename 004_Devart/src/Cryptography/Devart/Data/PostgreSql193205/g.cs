using System.IO;

namespace Devart.Cryptography.Devart.Data.PostgreSql193205
{
	internal class g
	{
		private readonly MemoryStream stream = new MemoryStream();

		public void ac(BigNumber number)
		{
			byte[] bytes = number.k();
			if (bytes.Length > 0 && (bytes[0] & 0x80) != 0)
			{
				byte[] signed = new byte[bytes.Length + 1];
				System.Buffer.BlockCopy(bytes, 0, signed, 1, bytes.Length);
				bytes = signed;
			}
			a(bytes);
		}

		public void a(byte[] data)
		{
			stream.WriteByte((byte)(data.Length >> 24));
			stream.WriteByte((byte)(data.Length >> 16));
			stream.WriteByte((byte)(data.Length >> 8));
			stream.WriteByte((byte)data.Length);
			stream.Write(data, 0, data.Length);
		}

		public byte[] ToArray()
		{
			return stream.ToArray();
		}
	}
}

/*
 * Accumulates length-prefixed SSH strings and mpints in memory; ToArray returns everything written
 * so far.
 */
using System.IO;

namespace Devart.Cryptography
{
	internal class KeyBlobWriter
	{
		private readonly MemoryStream stream = new MemoryStream();

		public void WriteMpint(BigNumber number)
		{
			byte[] bytes = number.ToByteArrayUnsigned();
			// A set top bit would read as negative, so a zero byte is put in front: the single
			// byte 0x80 is written as 00 00 00 02 00 80.
			if (bytes.Length > 0 && (bytes[0] & 0x80) != 0)
			{
				byte[] signed = new byte[bytes.Length + 1];
				System.Buffer.BlockCopy(bytes, 0, signed, 1, bytes.Length);
				bytes = signed;
			}
			WriteString(bytes);
		}

		public void WriteString(byte[] data)
		{
			// The length goes first as four big-endian bytes, then the bytes themselves.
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

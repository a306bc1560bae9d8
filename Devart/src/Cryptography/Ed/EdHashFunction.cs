/*
 * Converts between byte arrays and BigInteger for the field and its points.
 */
using System.Numerics;

namespace Devart.Cryptography.Ed
{
	/// <summary>
	/// The field's encoding: unsigned little-endian integers.
	/// </summary>
	internal class EdHashFunction
	{
		public BigInteger Decode(byte[] data)
		{
			// The extra zero high byte keeps the top bit from being read as a sign.
			byte[] little = new byte[data.Length + 1];
			System.Buffer.BlockCopy(data, 0, little, 0, data.Length);
			return new BigInteger(little);
		}

		public byte[] Encode(BigInteger value, int length)
		{
			byte[] little = value.ToByteArray();
			byte[] result = new byte[length];
			// Truncates or zero-pads to the given length: 255 becomes {0xFF, 0x00}, and a length
			// of 1 keeps {0xFF}.
			System.Buffer.BlockCopy(little, 0, result, 0, System.Math.Min(length, little.Length));
			return result;
		}
	}
}

/*
 * Hex decoding and byte-array equality helpers for the Ed code.
 */
using System;

namespace Devart.Cryptography.Ed
{
	internal static class EdByteComparer
	{
		public static byte[] FromHex(string hex)
		{
			// Reads two hex digits per byte; an odd trailing digit is ignored.
			byte[] result = new byte[hex.Length / 2];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
			}
			return result;
		}

		public static int AreEqual(byte[] x, byte[] y)
		{
			if (x.Length != y.Length)
			{
				return 0;
			}
			// Visits every byte and ORs the differences together, so the loop never stops at the
			// first mismatch. It returns 1 when the arrays are equal and 0 otherwise.
			int difference = 0;
			for (int i = 0; i < x.Length; i++)
			{
				difference |= x[i] ^ y[i];
			}
			return difference == 0 ? 1 : 0;
		}
	}
}

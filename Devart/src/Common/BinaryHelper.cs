/*
 * Byte-array helpers: an ordering comparison and UTF-8 decoding.
 */
using System.Text;

namespace Devart.Common
{
	internal static class BinaryHelper
	{
		public static int Compare(byte[] x, byte[] y)
		{
			if (x.Length != y.Length)
			{
				// Length decides first: a shorter array sorts before a longer one, whatever its
				// bytes are.
				return x.Length < y.Length ? -1 : 1;
			}
			return Compare(x, 0, y, 0, x.Length);
		}

		public static int Compare(byte[] x, int xOffset, byte[] y, int yOffset, int count)
		{
			for (int i = 0; i < count; i++)
			{
				int difference = x[xOffset + i] - y[yOffset + i];
				if (difference != 0)
				{
					// Returns the raw byte difference, not just a sign: {1,5} against {1,2} gives
					// 3.
					return difference;
				}
			}
			return 0;
		}

		public static string GetString(byte[] data)
		{
			return Encoding.UTF8.GetString(data);
		}
	}
}

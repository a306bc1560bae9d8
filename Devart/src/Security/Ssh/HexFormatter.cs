/*
 * Formats bytes as uppercase hex, two digits per byte, with a space after every fourth byte: 0A 1B
 * 2C 3D 4E becomes "0A1B2C3D 4E".
 */
using System.Text;

namespace Devart.Security.Ssh
{
	internal class HexFormatter
	{
		public static string ToHexString(byte[] data)
		{
			return ToHexStringRange(data, 0, data.Length);
		}

		public static string ToHexStringRange(byte[] data, int offset, int count)
		{
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < count; i++)
			{
				stringBuilder.Append(data[offset + i].ToString("X2"));
				// A count that is a multiple of 4 leaves a trailing space.
				if (i % 4 == 3)
				{
					stringBuilder.Append(' ');
				}
			}
			return stringBuilder.ToString();
		}
	}
}

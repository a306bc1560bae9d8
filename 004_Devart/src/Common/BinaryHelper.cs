using System.Text;

namespace Devart.Common
{
	internal static class BinaryHelper
	{
		public static int a(byte[] x, byte[] y)
		{
			if (x.Length != y.Length)
			{
				return x.Length < y.Length ? -1 : 1;
			}
			return a(x, 0, y, 0, x.Length);
		}

		public static int a(byte[] x, int xOffset, byte[] y, int yOffset, int count)
		{
			for (int i = 0; i < count; i++)
			{
				int difference = x[xOffset + i] - y[yOffset + i];
				if (difference != 0)
				{
					return difference;
				}
			}
			return 0;
		}

		public static string a(byte[] data)
		{
			return Encoding.UTF8.GetString(data);
		}
	}
}

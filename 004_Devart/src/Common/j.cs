using System;
using System.Collections;

namespace Devart.Common
{
	internal static class j
	{
		public static void a(object value, string name)
		{
			if (value == null)
			{
				throw new ArgumentNullException(name);
			}
		}

		public static bool c(string x, string y, bool ignoreCase)
		{
			return string.Equals(x, y, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
		}

		public static bool a(Hashtable table, string key, out object value)
		{
			value = table[key];
			return value != null;
		}

		public static string d(string value)
		{
			return value.ToLowerInvariant();
		}
	}
}

/*
 * Small shared helpers: a null-argument guard, ordinal string equality with optional case folding,
 * a Hashtable lookup that reports whether a value was found, and culture-invariant lowercasing.
 */
using System;
using System.Collections;

namespace Devart.Common
{
	internal static class Utils
	{
		public static void CheckArgumentNull(object value, string name)
		{
			if (value == null)
			{
				throw new ArgumentNullException(name);
			}
		}

		public static bool StringEquals(string x, string y, bool ignoreCase)
		{
			return string.Equals(x, y, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
		}

		public static bool TryGetValue(Hashtable table, string key, out object value)
		{
			// A Hashtable indexer yields null for a missing key, so a key stored with a null value
			// also reports false.
			value = table[key];
			return value != null;
		}

		public static string ToLower(string value)
		{
			return value.ToLowerInvariant();
		}
	}
}

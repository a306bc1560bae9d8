/*
 * Converts settings values to strings, integers and booleans with the invariant culture, and
 * reports bad input as ArgumentException.
 */
using System;
using System.Globalization;

namespace Devart.Common
{
	internal static class ValueConverter
	{
		public static string ToInvariantString(object value)
		{
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public static int ToInt32(object value)
		{
			try
			{
				// Strings are parsed with NumberStyles.Integer, so surrounding spaces and a
				// leading sign are accepted; other types go through Convert.
				return value is string ? int.Parse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture) : Convert.ToInt32(value, CultureInfo.InvariantCulture);
			}
			catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidCastException)
			{
				throw new ArgumentException(ResourceStrings.GetString("InvalidIntegerValue", value), ex);
			}
		}

		public static bool ToBoolean(object value)
		{
			if (value is bool)
			{
				return (bool)value;
			}
			// The text is trimmed and lowercased first: " Yes " gives true, while "1" or a null
			// value throws.
			switch (ToInvariantString(value).Trim().ToLowerInvariant())
			{
				case "true":
				case "yes":
					return true;
				case "false":
				case "no":
					return false;
				default:
					throw new ArgumentException(ResourceStrings.GetString("InvalidBooleanValue", value));
			}
		}
	}
}

using System;
using System.Globalization;

namespace Devart.Common.Devart.Data.PostgreSql193205
{
	internal static class c
	{
		public static string a(object value)
		{
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public static int b(object value)
		{
			try
			{
				return value is string ? int.Parse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture) : Convert.ToInt32(value, CultureInfo.InvariantCulture);
			}
			catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidCastException)
			{
				throw new ArgumentException(d.a("InvalidIntegerValue", value), ex);
			}
		}

		public static bool aqw(object value)
		{
			if (value is bool)
			{
				return (bool)value;
			}
			switch (a(value).Trim().ToLowerInvariant())
			{
				case "true":
				case "yes":
					return true;
				case "false":
				case "no":
					return false;
				default:
					throw new ArgumentException(d.a("InvalidBooleanValue", value));
			}
		}
	}
}

/*
 * Returns the key itself, or "key: a, b" when arguments are given.
 */
namespace Devart.Common
{
	internal static class ResourceStrings
	{
		public static string GetString(string key, params object[] args)
		{
			return args.Length == 0 ? key : key + ": " + string.Join(", ", args);
		}
	}
}

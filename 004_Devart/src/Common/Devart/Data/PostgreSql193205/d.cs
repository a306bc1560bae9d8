namespace Devart.Common.Devart.Data.PostgreSql193205
{
	internal static class d
	{
		public static string a(string key, params object[] args)
		{
			return args.Length == 0 ? key : key + ": " + string.Join(", ", args);
		}
	}
}

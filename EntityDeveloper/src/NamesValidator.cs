using System.Linq;
using System.Text;

namespace EntityDeveloper
{
	static class NamesValidator
	{
		/// <summary>
		/// Keeps letters, digits and underscores (and the dots of a namespace); a name that would
		/// start with a digit gets a leading underscore.
		/// </summary>
		public static string GetValidIdentifier(string name)
		{
			var sb = new StringBuilder();
			foreach (var part in name.Split('.'))
			{
				if (sb.Length > 0)
					sb.Append('.');
				var identifier = new string(part.Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
				if (identifier.Length == 0 || char.IsDigit(identifier[0]))
					identifier = "_" + identifier;
				sb.Append(identifier);
			}
			return sb.ToString();
		}
	}
}

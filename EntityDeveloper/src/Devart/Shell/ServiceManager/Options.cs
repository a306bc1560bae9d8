using System.Configuration;

namespace Devart.Shell.ServiceManager
{
	/// <summary>
	/// The program's own options: switches in its configuration file's appSettings, keyed
	/// "category.name". A switch that is not set is off.
	/// </summary>
	static class Options
	{
		public static object GetValue(string category, string name)
		{
			bool value;
			return bool.TryParse(ConfigurationManager.AppSettings[category + "." + name], out value) && value;
		}
	}
}

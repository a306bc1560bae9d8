using System.Configuration;

namespace Devart.EntityDeveloper.Vs
{
	static class ProductInfo
	{
		/// <summary>
		/// The product's configuration: the .config file next to this assembly (empty if absent).
		/// </summary>
		public static Configuration OpenConfiguration()
		{
			return ConfigurationManager.OpenExeConfiguration(typeof(ProductInfo).Assembly.Location);
		}
	}
}

/*
 * EF Core model settings; a new instance targets EntityFrameworkCore30, keeps the connection
 * string in app config and leaves lazy-loading proxies off.
 */
namespace EntityDeveloper.EntityFrameworkCore
{
	class EntityContextModelSettings : ModelSettings
	{
		public EntityContextModelSettings()
		{
			EntityFrameworkCoreVersion = EntityFrameworkCoreVersion.EntityFrameworkCore30;
			ConnectionStringInAppConfig = true;
		}

		public EntityFrameworkCoreVersion EntityFrameworkCoreVersion { get; set; }

		public bool ConnectionStringInAppConfig { get; set; }

		public bool UseLazyLoadingProxies { get; set; }
	}
}

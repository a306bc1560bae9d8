namespace EntityDeveloper
{
	static class TargetFrameworkExtensions
	{
		public static bool IsDotNet(this TargetFramework targetFramework)
		{
			// Relies on member order; Net5, WindowsPhone and Silverlight5 belong to neither
			// family.
			return targetFramework <= TargetFramework.Net452;
		}

		public static bool IsNetCore(this TargetFramework targetFramework)
		{
			return targetFramework >= TargetFramework.NetCoreApp10 && targetFramework <= TargetFramework.NetCoreApp31;
		}
	}
}

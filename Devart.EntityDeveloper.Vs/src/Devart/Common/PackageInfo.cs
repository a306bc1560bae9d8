namespace Devart.Common
{
	/// <summary>
	/// A NuGet package to install; a null version installs the latest one.
	/// </summary>
	class PackageInfo
	{
		public string PackageName { get; set; }

		public string PackageVersion { get; set; }

		public bool IsPrerelease { get; set; }

		public bool IncludePrerelease { get; set; }

		public string Source { get; set; }
	}
}

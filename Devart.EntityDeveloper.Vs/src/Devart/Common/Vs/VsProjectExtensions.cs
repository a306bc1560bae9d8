using System;
using System.Runtime.Versioning;
using EnvDTE;
using EntityDeveloper;

namespace Devart.Common.Vs
{
	static class VsProjectExtensions
	{
		/// <summary>
		/// The project kind of ASP.NET 5 (DNX) projects.
		/// </summary>
		const string AspNet5ProjectKind = "{8BB2217D-0F2D-49D1-97BC-3654ED321F3B}";

		/// <summary>
		/// Maps a .NET Framework 4.x or .NET Core TargetFrameworkMoniker; any other one is unknown.
		/// </summary>
		public static bool TryGetTargetFramework(this Project project, out TargetFramework targetFramework)
		{
			targetFramework = TargetFramework.Net40;
			FrameworkName name = GetFrameworkName(project);
			if (name == null)
				return false;
			Version v = name.Version;
			if (name.Identifier == ".NETFramework" && v.Major == 4)
				targetFramework = v >= new Version(4, 5, 2) ? TargetFramework.Net452 : v >= new Version(4, 5, 1) ? TargetFramework.Net451 : TargetFramework.Net40;
			else if (name.Identifier == ".NETCoreApp")
				targetFramework = v >= new Version(3, 1) ? TargetFramework.NetCoreApp31 : v >= new Version(3, 0) ? TargetFramework.NetCoreApp30 : v >= new Version(2, 2) ? TargetFramework.NetCoreApp22
					: v >= new Version(2, 1) ? TargetFramework.NetCoreApp21 : v >= new Version(2, 0) ? TargetFramework.NetCoreApp20 : TargetFramework.NetCoreApp10;
			else
				return false;
			return true;
		}

		/// <summary>
		/// A .NET Core or .NET Standard project: its TargetFramework number is that platform's
		/// version, not the .NET Framework's.
		/// </summary>
		public static bool IsOldVsProject(this Project project)
		{
			FrameworkName name = GetFrameworkName(project);
			return name != null && (name.Identifier == ".NETCoreApp" || name.Identifier == ".NETStandard");
		}

		public static bool IsAspNet5(this Project project)
		{
			return string.Equals(project.Kind, AspNet5ProjectKind, StringComparison.OrdinalIgnoreCase);
		}

		static FrameworkName GetFrameworkName(Project project)
		{
			try {
				return new FrameworkName((string)project.Properties.Item("TargetFrameworkMoniker").Value);
			} catch {
				return null;
			}
		}
	}
}

using System.Collections.Generic;

namespace Devart.Common.Vs
{
	/// <summary>
	/// Visual Studio 2012's NuGet: the same console commands, sent to the hosting VS.
	/// </summary>
	static class NuGetOldExecutor
	{
		public static void InstallPackage(List<PackageInfo> packages, string targetProject)
		{
			NuGetNewExecutor.InstallPackage(VSNet.Dte, packages, targetProject, null);
		}
	}
}

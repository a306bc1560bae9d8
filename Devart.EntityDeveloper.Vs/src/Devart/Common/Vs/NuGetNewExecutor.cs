/*
 * Builds one console command string for each package from its name, the target project and an
 * optional version, source and prerelease switch, and hands each one to the DTE's Package Manager
 * Console command.
 */
using System.Collections.Generic;
using System.Text;
using EnvDTE;

namespace Devart.Common.Vs
{
	/// <summary>
	/// Installs packages through Visual Studio's Package Manager Console, one Install-Package
	/// command a package, in list order.
	/// </summary>
	static class NuGetNewExecutor
	{
		public static void InstallPackage(DTE dte, List<PackageInfo> packages, string targetProject, string rootName)
		{
			// A root name nests the project beneath it: root "Src" and project "App" give
			// "Src\App". An empty root uses the project name as it stands.
			string projectName = string.IsNullOrEmpty(rootName) ? targetProject : rootName + "\\" + targetProject;
			foreach (PackageInfo package in packages)
			{
				// The project name is wrapped in single quotes, so a name that contains spaces
				// stays one argument.
				StringBuilder command = new StringBuilder("Install-Package ").Append(package.PackageName).Append(" -ProjectName '").Append(projectName).Append('\'');
				if (!string.IsNullOrEmpty(package.PackageVersion))
					command.Append(" -Version ").Append(package.PackageVersion);
				if (!string.IsNullOrEmpty(package.Source))
					command.Append(" -Source '").Append(package.Source).Append('\'');
				if (package.IncludePrerelease)
					command.Append(" -IncludePrerelease");
				dte.ExecuteCommand("View.PackageManagerConsole", command.ToString());
			}
		}
	}
}

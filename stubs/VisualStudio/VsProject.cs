// Part of the stand-in for Visual Studio's automation objects: EnvDTE.Project, a C# project in a
// directory with its name, default namespace and target framework. Its properties are VS's:
// FullPath, DefaultNamespace, TargetFrameworkMoniker and TargetFramework (major << 16 | build << 8
// | minor: 262406 for 4.6.1, 262663 for 4.7.2).
using System;
using System.IO;
using System.Runtime.Versioning;
using EnvDTE;

namespace VsHost
{
	public class VsProject
	{
		public const string CSharpProjectKind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";

		public VsProject(VsDte dte, string name, string directory, string defaultNamespace, string targetFrameworkMoniker, string kind = CSharpProjectKind)
		{
			Directory.CreateDirectory(directory);
			Name = name;
			Kind = kind;
			FullName = Path.Combine(directory, name + ".csproj");
			Version version = new FrameworkName(targetFrameworkMoniker).Version;
			PropertyList = new VsProperties();
			PropertyList.Add("FullPath", Path.GetFullPath(directory) + Path.DirectorySeparatorChar);
			PropertyList.Add("DefaultNamespace", defaultNamespace);
			PropertyList.Add("TargetFrameworkMoniker", targetFrameworkMoniker);
			PropertyList.Add("TargetFramework", (uint)(version.Major << 16 | Math.Max(version.Build, 0) << 8 | version.Minor));
			Properties = VsObject.Create<Properties>(PropertyList);
			Items = new VsProjectItems(Path.GetFullPath(directory));
			ProjectItems = Items.Proxy;
			DTE = dte.Proxy;
			Proxy = VsObject.Create<Project>(this);
		}

		public string Name { get; private set; }

		public string Kind { get; private set; }

		public string FullName { get; private set; }

		public VsProperties PropertyList { get; private set; }

		public Properties Properties { get; private set; }

		public VsProjectItems Items { get; private set; }

		public ProjectItems ProjectItems { get; private set; }

		public DTE DTE { get; private set; }

		public Project Proxy { get; private set; }
	}
}

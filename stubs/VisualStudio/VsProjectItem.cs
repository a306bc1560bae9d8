// Part of the stand-in for Visual Studio's automation objects: EnvDTE.ProjectItem, a file or a
// folder of a project. A folder has ProjectItems; a file has none (null).
using System.IO;
using EnvDTE;

namespace VsHost
{
	public class VsProjectItem
	{
		public VsProjectItem(string fullPath, bool isFolder)
		{
			FullPath = fullPath;
			Name = Path.GetFileName(fullPath);
			if (isFolder)
				Items = new VsProjectItems(fullPath);
			ProjectItems = Items == null ? null : Items.Proxy;
			Kind = isFolder ? Constants.vsProjectItemKindPhysicalFolder : Constants.vsProjectItemKindPhysicalFile;
			Proxy = VsObject.Create<ProjectItem>(this);
		}

		public ProjectItem Proxy { get; private set; }

		public string Name { get; private set; }

		public string Kind { get; private set; }

		public string FullPath { get; private set; }

		public VsProjectItems Items { get; private set; }

		public ProjectItems ProjectItems { get; private set; }
	}
}

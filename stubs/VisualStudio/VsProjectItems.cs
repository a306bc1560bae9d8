// Part of the stand-in for Visual Studio's automation objects: EnvDTE.ProjectItems, the items of
// a project or folder. AddFolder makes the directory on disk; AddFromFile adds an existing file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnvDTE;

namespace VsHost
{
	public class VsProjectItems
	{
		readonly string directory;

		public VsProjectItems(string directory)
		{
			this.directory = directory;
			Items = new List<VsProjectItem>();
			Proxy = VsObject.Create<ProjectItems>(this);
		}

		public List<VsProjectItem> Items { get; private set; }

		public ProjectItems Proxy { get; private set; }

		public int Count
		{
			get { return Items.Count; }
		}

		public ProjectItem Item(object index)
		{
			return (index is int ? Items[(int)index - 1] : Items.First(i => string.Equals(i.Name, index as string, StringComparison.OrdinalIgnoreCase))).Proxy;
		}

		public IEnumerator GetEnumerator()
		{
			return Items.Select(i => i.Proxy).ToList().GetEnumerator();
		}

		public ProjectItem AddFolder(string name, string kind)
		{
			string path = Path.Combine(directory, name);
			Directory.CreateDirectory(path);
			return Add(new VsProjectItem(path, true));
		}

		public ProjectItem AddFromFile(string fileName)
		{
			if (!File.Exists(fileName))
				throw new FileNotFoundException(null, fileName);
			return Add(new VsProjectItem(Path.GetFullPath(fileName), false));
		}

		ProjectItem Add(VsProjectItem item)
		{
			Items.Add(item);
			return item.Proxy;
		}
	}
}

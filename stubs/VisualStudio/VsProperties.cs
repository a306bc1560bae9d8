// Part of the stand-in for Visual Studio's automation objects: EnvDTE.Properties, a project's
// properties by name. As in VS, an unknown name throws ArgumentException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EnvDTE;

namespace VsHost
{
	public class VsProperties
	{
		readonly Dictionary<string, Property> properties = new Dictionary<string, Property>();

		public void Add(string name, object value)
		{
			properties[name] = VsObject.Create<Property>(new VsProperty(name, value));
		}

		public Property Item(object index)
		{
			Property property;
			if (!properties.TryGetValue(index as string ?? "", out property))
				throw new ArgumentException("The parameter is incorrect.", "index");
			return property;
		}

		public int Count
		{
			get { return properties.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return properties.Values.ToList().GetEnumerator();
		}
	}
}

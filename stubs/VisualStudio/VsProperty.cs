// Part of the stand-in for Visual Studio's automation objects: EnvDTE.Property, a project
// property with its value.
namespace VsHost
{
	public class VsProperty
	{
		public VsProperty(string name, object value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; private set; }

		public object Value { get; set; }
	}
}

using System.Collections.Generic;

namespace EntityDeveloper.Core.Metadata
{
	/// <summary>
	/// A class mapped to a table or view.
	/// </summary>
	class ModelClass
	{
		public ModelClass()
		{
			Properties = new List<ModelProperty>();
		}

		public string Name { get; set; }

		public string Schema { get; set; }

		public string TableName { get; set; }

		public bool IsView { get; set; }

		public List<ModelProperty> Properties { get; private set; }
	}
}

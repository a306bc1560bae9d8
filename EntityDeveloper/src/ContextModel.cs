using System.Collections.Generic;
using EntityDeveloper.Core.Metadata;

namespace EntityDeveloper
{
	/// <summary>
	/// A model: its context class, connection, settings and the classes and methods it maps.
	/// </summary>
	class ContextModel
	{
		public ContextModel() : this(new ModelSettings())
		{
		}

		protected ContextModel(ModelSettings settings)
		{
			Settings = settings;
			Validator = new ModelValidator();
			Classes = new List<ModelClass>();
			Methods = new List<ModelMethod>();
			ContextClass = "DataContext";
		}

		public ModelDescriptor Descriptor { get; set; }

		public ModelSettings Settings { get; private set; }

		public ModelValidator Validator { get; private set; }

		/// <summary>
		/// The model file it was loaded from or saved to; the generator writes next to it.
		/// </summary>
		public string FileName { get; set; }

		public string ContextClass { get; set; }

		public string DefaultNamespace { get; set; }

		public string ProviderName { get; set; }

		public string ConnectionString { get; set; }

		public List<ModelClass> Classes { get; private set; }

		public List<ModelMethod> Methods { get; private set; }
	}
}

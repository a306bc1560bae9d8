using System.Collections.Generic;

namespace EntityDeveloper.Core.Metadata
{
	/// <summary>
	/// A method mapped to a stored procedure or function; ResultColumns are read only for the
	/// routines that Create-Model is told to execute.
	/// </summary>
	class ModelMethod
	{
		public ModelMethod()
		{
			Parameters = new List<ModelParameter>();
			ResultColumns = new List<ModelProperty>();
		}

		public string Name { get; set; }

		public string Schema { get; set; }

		public string RoutineName { get; set; }

		public bool IsProcedure { get; set; }

		public List<ModelParameter> Parameters { get; private set; }

		public List<ModelProperty> ResultColumns { get; private set; }
	}
}

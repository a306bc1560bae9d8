/*
 * A template attached to one model; it starts enabled, and generation skips templates whose
 * Enabled is false.
 */
namespace EntityDeveloper
{
	class ModelTemplate
	{
		public ModelTemplate(string displayName, string name, ContextModel model)
		{
			DisplayName = displayName;
			Name = name;
			Model = model;
			Enabled = true;
		}

		public string DisplayName { get; private set; }

		public string Name { get; private set; }

		public ContextModel Model { get; private set; }

		public string Description { get; set; }

		public bool Enabled { get; set; }
	}
}

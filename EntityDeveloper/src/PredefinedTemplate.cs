/*
 * A built-in template of an ORM: its name, display name and description, all fixed at
 * construction.
 */
namespace EntityDeveloper
{
	class PredefinedTemplate
	{
		public PredefinedTemplate(string name, string displayName, string description)
		{
			Name = name;
			DisplayName = displayName;
			Description = description;
		}

		public string Name { get; private set; }

		public string DisplayName { get; private set; }

		public string Description { get; private set; }
	}
}

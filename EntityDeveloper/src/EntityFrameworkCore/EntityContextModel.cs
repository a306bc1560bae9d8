/*
 * The EF Core model: settings typed as EntityContextModelSettings, plus checks for whether any
 * class property has a spatial or hierarchyid column type.
 */
using System.Linq;

namespace EntityDeveloper.EntityFrameworkCore
{
	class EntityContextModel : ContextModel
	{
		public EntityContextModel() : base(new EntityContextModelSettings())
		{
		}

		public new EntityContextModelSettings Settings
		{
			get { return (EntityContextModelSettings)base.Settings; }
		}

		public bool HasSpatials
		{
			get { return HasColumnOfType("geometry", "geography"); }
		}

		public bool HasHierarchyId
		{
			get { return HasColumnOfType("hierarchyid"); }
		}

		public string GetProviderName()
		{
			return ProviderName;
		}

		/// <summary>
		/// Compares each class property's lower-cased DbType with the given lower-case names and
		/// skips null DbTypes; methods' result columns are not searched.
		/// </summary>
		private bool HasColumnOfType(params string[] dbTypes)
		{
			return Classes.SelectMany(c => c.Properties).Any(p => p.DbType != null && dbTypes.Contains(p.DbType.ToLowerInvariant()));
		}
	}
}

/*
 * Holds one shared ModelDescriptor per ORM, each with its description, model file extensions,
 * model factory and a single predefined template; GetOrmProviders lists them all, and each other
 * getter returns one.
 */
using System.Collections.Generic;
using EntityDeveloper.DataAccess;
using EntityDeveloper.EntityFrameworkCore;

namespace EntityDeveloper
{
	/// <summary>
	/// The ORMs the program knows, in the fixed order that model file lookups follow.
	/// </summary>
	static class EdConfiguration
	{
		/// <summary>
		/// Only EF Core creates an EntityContextModel with EF Core settings; Telerik Data Access
		/// gets a DataAccessContextModel and the rest a plain ContextModel.
		/// </summary>
		private static readonly ModelDescriptor efCore = new ModelDescriptor("Entity Framework Core", "EF Core", new[] { ".efml" },
			() => new EntityContextModel(), new PredefinedTemplate("EF Core", "EF Core", "DbContext and entity classes for Entity Framework Core."));
		private static readonly ModelDescriptor entityFramework = new ModelDescriptor("Entity Framework", "Entity Framework", new[] { ".edml" },
			() => new ContextModel(), new PredefinedTemplate("Entity Framework", "Entity Framework", "ObjectContext and entity classes for Entity Framework."));
		private static readonly ModelDescriptor hibernate = new ModelDescriptor("NHibernate", "NHibernate", new[] { ".hbml" },
			() => new ContextModel(), new PredefinedTemplate("NHibernate", "NHibernate", "Session helper and entity classes for NHibernate."));
		/// <summary>
		/// LinqConnect and LINQ to SQL share .lqml, as Entity Framework and EntityDAC share .edml;
		/// a first-match lookup by extension over GetOrmProviders finds LinqConnect and Entity
		/// Framework.
		/// </summary>
		private static readonly ModelDescriptor linqConnect = new ModelDescriptor("LinqConnect", "LinqConnect", new[] { ".lqml" },
			() => new ContextModel(), new PredefinedTemplate("LinqConnect", "LinqConnect", "DataContext and entity classes for LinqConnect."));
		private static readonly ModelDescriptor msLinq = new ModelDescriptor("LINQ to SQL", "LINQ to SQL", new[] { ".lqml" },
			() => new ContextModel(), new PredefinedTemplate("LINQ to SQL", "LINQ to SQL", "DataContext and entity classes for LINQ to SQL."));
		private static readonly ModelDescriptor dataAccess = new ModelDescriptor("Telerik Data Access", "Telerik Data Access", new[] { ".daml" },
			() => new DataAccessContextModel(), new PredefinedTemplate("Telerik Data Access", "Telerik Data Access", "OpenAccessContext and entity classes for Telerik Data Access."));
		/// <summary>
		/// EntityDAC's template is named MappedEntity, not after its ORM suffix as the others are.
		/// </summary>
		private static readonly ModelDescriptor entityDac = new ModelDescriptor("EntityDAC", "EntityDAC", new[] { ".edml" },
			() => new ContextModel(), new PredefinedTemplate("MappedEntity", "MappedEntity", "DataContext and mapped entity classes for EntityDAC."));

		/// <summary>
		/// A new list on each call, so callers may reorder or filter it; the descriptors inside are
		/// the shared instances.
		/// </summary>
		public static List<ModelDescriptor> GetOrmProviders()
		{
			return new List<ModelDescriptor> { efCore, entityFramework, hibernate, linqConnect, msLinq, dataAccess, entityDac };
		}

		/// <summary>
		/// Each getter returns the same instance every time, so descriptors can be compared by
		/// reference.
		/// </summary>
		public static ModelDescriptor GetEFCoreDescriptor()
		{
			return efCore;
		}

		public static ModelDescriptor GetEntityFrameworkDescriptor()
		{
			return entityFramework;
		}

		public static ModelDescriptor GetHibernateDescriptor()
		{
			return hibernate;
		}

		public static ModelDescriptor GetLinqConnectDescriptor()
		{
			return linqConnect;
		}

		public static ModelDescriptor GetMsLinqDescriptor()
		{
			return msLinq;
		}

		public static ModelDescriptor GetDataAccessDescriptor()
		{
			return dataAccess;
		}

		public static ModelDescriptor GetEntityDacDescriptor()
		{
			return entityDac;
		}
	}
}

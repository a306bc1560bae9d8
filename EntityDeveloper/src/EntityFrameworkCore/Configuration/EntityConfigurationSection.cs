/*
 * Exposes the EF Core configuration section as read-only strings: a NuGet package version and a
 * package source for each of the pgSql, mySql, oracle and sqLite providers.
 */
using System.Configuration;

namespace EntityDeveloper.EntityFrameworkCore.Configuration
{
	/// <summary>
	/// The section "entityDeveloper/EFCore": NuGet versions and sources of the EF Core provider
	/// packages. Public, as the configuration system creates it.
	/// </summary>
	public class EntityConfigurationSection : ConfigurationSection
	{
		/// <summary>
		/// Each getter indexes the base element by the same key that its ConfigurationProperty
		/// declares and casts the stored value to string; the two strings must stay identical.
		/// </summary>
		[ConfigurationProperty("pgSqlNugetVersion")]
		public string PgSqlNugetVersion { get { return (string)this["pgSqlNugetVersion"]; } }

		[ConfigurationProperty("pgSqlNugetSource")]
		public string PgSqlNugetSource { get { return (string)this["pgSqlNugetSource"]; } }

		[ConfigurationProperty("mySqlNugetVersion")]
		public string MySqlNugetVersion { get { return (string)this["mySqlNugetVersion"]; } }

		[ConfigurationProperty("mySqlNugetSource")]
		public string MySqlNugetSource { get { return (string)this["mySqlNugetSource"]; } }

		[ConfigurationProperty("oracleNugetVersion")]
		public string OracleNugetVersion { get { return (string)this["oracleNugetVersion"]; } }

		[ConfigurationProperty("oracleNugetSource")]
		public string OracleNugetSource { get { return (string)this["oracleNugetSource"]; } }

		/// <summary>
		/// The attribute keys keep their own casing, such as sqLite, while the property is spelled
		/// SQLite.
		/// </summary>
		[ConfigurationProperty("sqLiteNugetVersion")]
		public string SQLiteNugetVersion { get { return (string)this["sqLiteNugetVersion"]; } }

		[ConfigurationProperty("sqLiteNugetSource")]
		public string SQLiteNugetSource { get { return (string)this["sqLiteNugetSource"]; } }
	}
}

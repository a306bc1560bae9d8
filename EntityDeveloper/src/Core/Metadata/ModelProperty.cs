namespace EntityDeveloper.Core.Metadata
{
	/// <summary>
	/// A property mapped to a column. Type is the .NET type's full name, DbType the column's
	/// database type.
	/// </summary>
	class ModelProperty
	{
		public string Name { get; set; }

		public string ColumnName { get; set; }

		public string Type { get; set; }

		public string DbType { get; set; }

		public bool Nullable { get; set; }

		public bool IsKey { get; set; }
	}
}

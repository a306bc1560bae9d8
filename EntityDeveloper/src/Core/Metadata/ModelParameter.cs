namespace EntityDeveloper.Core.Metadata
{
	class ModelParameter
	{
		public string Name { get; set; }

		public string Type { get; set; }

		public string DbType { get; set; }

		/// <summary>
		/// IN, OUT or INOUT, as INFORMATION_SCHEMA.PARAMETERS gives it.
		/// </summary>
		public string Direction { get; set; }
	}
}

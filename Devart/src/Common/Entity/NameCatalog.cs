/*
 * Stores a column-name array and a two-dimensional string grid in inherited fields, and hands
 * itself to an EntityVisitor through Accept.
 */
using System;

namespace Devart.Common.Entity
{
	internal class NameCatalog : EntityBase
	{
		[Obsolete("Do not use this constructor explicitly. Use DbActionFactory for creating an instance of this class.")]
		public static NameCatalog Create()
		{
			return new NameCatalog();
		}

		protected NameCatalog() : base(ProviderInfo.DefaultProvider)
		{
		}

		public string[] GetColumnNames()
		{
			return columnNames;
		}

		public void SetColumnNames(string[] columnNames)
		{
			// Keeps the caller's array reference, not a copy, so later changes to that array
			// appear in GetColumnNames.
			base.columnNames = columnNames;
		}

		public string[,] GetColumnGrid()
		{
			return columnGrid;
		}

		public void SetColumnGrid(string[,] columnGrid)
		{
			base.columnGrid = columnGrid;
		}

		public override void Accept(EntityVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}

/*
 * Abstract visitor-pattern element that holds column names, a column grid and its provider.
 */
namespace Devart.Common.Entity
{
	internal abstract class EntityBase
	{
		protected string[] columnNames;

		protected string[,] columnGrid;

		private readonly ProviderInfo provider;

		protected EntityBase(ProviderInfo provider)
		{
			this.provider = provider;
		}

		public abstract void Accept(EntityVisitor visitor);
	}
}

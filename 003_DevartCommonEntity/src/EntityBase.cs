namespace Devart.Common.Entity
{
	internal abstract class EntityBase
	{
		protected string[] mj;

		protected string[,] mk;

		private readonly ProviderInfo provider;

		protected EntityBase(ProviderInfo provider)
		{
			this.provider = provider;
		}

		public abstract void Accept(EntityVisitor visitor);
	}
}

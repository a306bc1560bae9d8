/*
 * Abstract visitor with a single visit method for NameCatalog objects.
 */
namespace Devart.Common.Entity
{
	internal abstract class EntityVisitor
	{
		public abstract void Visit(NameCatalog catalog);
	}
}

/*
 * Provider descriptor with one shared default instance and no state.
 */
namespace Devart.Common.Entity
{
	internal class ProviderInfo
	{
		public static readonly ProviderInfo DefaultProvider = new ProviderInfo();
	}
}

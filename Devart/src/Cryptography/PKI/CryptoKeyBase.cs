/*
 * Abstract base for keys that report their algorithm and expose their parameters as KeyParameters.
 */
namespace Devart.Cryptography.PKI
{
	internal abstract class CryptoKeyBase
	{
		public abstract KeyParameters GetParameters();

		public abstract PublicKeyAlgorithm GetAlgorithm();

		protected CryptoKeyBase()
		{
		}
	}
}

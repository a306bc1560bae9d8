
/*
 * Abstract key parameters that report their algorithm and serialize themselves into a
 * KeyBlobWriter.
 */
namespace Devart.Cryptography.PKI
{
	internal abstract class KeyParameters
	{
		public abstract PublicKeyAlgorithm Algorithm { get; }

		public abstract void WriteTo(KeyBlobWriter writer);
	}
}

using Devart.Cryptography.Devart.Data.PostgreSql193205;

namespace Devart.Cryptography.PKI
{
	internal abstract class KeyParameters
	{
		public abstract PublicKeyAlgorithm Algorithm { get; }

		public abstract void WriteTo(g writer);
	}
}

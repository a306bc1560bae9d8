/*
 * Contract for signing data and for initializing from data together with its signature.
 */
namespace Devart.Cryptography.PKI
{
	internal interface IKeyMaterial
	{
		byte[] Sign(byte[] data);

		void Initialize(byte[] data, byte[] signature);
	}
}

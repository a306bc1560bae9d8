/*
 * Public key algorithms; SshBlobEncoder maps each one to its SSH name.
 */
namespace Devart.Cryptography.PKI
{
	internal enum PublicKeyAlgorithm
	{
		RSA,
		DSA,
		ED25519
	}
}

using Devart.Cryptography.PKI;

namespace Devart.Security.Ssh
{
	internal static class SshBlobEncoder
	{
		// The SSH name of a public key algorithm.
		public static string GetAlgorithmName(PublicKeyAlgorithm algorithm)
		{
			switch (algorithm)
			{
				case PublicKeyAlgorithm.RSA:
					return "ssh-rsa";
				case PublicKeyAlgorithm.DSA:
					return "ssh-dss";
				default:
					return "ssh-ed25519";
			}
		}
	}
}

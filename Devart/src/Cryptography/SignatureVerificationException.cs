/*
 * CryptographicException thrown when a signature or its padding fails to check.
 */
using System.Security.Cryptography;

namespace Devart.Cryptography
{
	internal class SignatureVerificationException : CryptographicException
	{
		public SignatureVerificationException(string message)
			: base(message)
		{
		}
	}
}

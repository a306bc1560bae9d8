/*
 * Holds an RSA public exponent and modulus, writes them to a key blob in that order, and verifies
 * signatures by raising the signature to the exponent modulo the modulus. The result is compared
 * either with a raw expected value or, after Pkcs1Padding.Unpad, with the DigestInfoPrefix.Sha1
 * bytes followed by the digest.
 */
using System;
using Devart.Common;

namespace Devart.Cryptography.PKI
{
	internal class RsaPublicKey : KeyParameters, IKeyOperations
	{
		private readonly BigNumber exponent;
		private readonly BigNumber modulus;

		public RsaPublicKey(BigNumber exponent, BigNumber modulus)
		{
			this.exponent = exponent;
			this.modulus = modulus;
		}
		public override PublicKeyAlgorithm Algorithm
		{
			get
			{
				return PublicKeyAlgorithm.RSA;
			}
		}
		public BigNumber Exponent
		{
			get
			{
				return this.exponent;
			}
		}
		public BigNumber Modulus
		{
			get
			{
				return this.modulus;
			}
		}
		/// <summary>
		/// No padding is removed here, so expected must already hold the whole padded value.
		/// </summary>
		public void Verify(byte[] signature, byte[] expected)
		{
			if (BigNumber.NotEqual(this.ApplyPublicKey(signature), new BigNumber(expected)))
			{
				throw new SignatureVerificationException("Failed to verify");
			}
		}
		private BigNumber ApplyPublicKey(byte[] signature)
		{
			return new BigNumber(signature).ModPow(this.exponent, this.modulus);
		}
		public void VerifyDigest(byte[] signature, byte[] digest)
		{
			byte[] decoded = Pkcs1Padding.Unpad(this.ApplyPublicKey(signature), 1).ToByteArrayUnsigned();
			// The length check runs before the byte comparison, so a decoding of the wrong size
			// fails with its own message. The SHA-1 prefix is used whatever the length of the
			// supplied digest.
			if (decoded.Length != DigestInfoPrefix.Sha1.Length + digest.Length)
			{
				throw new SignatureVerificationException("result is too short");
			}
			byte[] expected = new byte[decoded.Length];
			Buffer.BlockCopy(DigestInfoPrefix.Sha1, 0, expected, 0, DigestInfoPrefix.Sha1.Length);
			Buffer.BlockCopy(digest, 0, expected, DigestInfoPrefix.Sha1.Length, digest.Length);
			if (BinaryHelper.Compare(expected, decoded) != 0)
			{
				throw new SignatureVerificationException("failed to verify");
			}
		}
		public override void WriteTo(KeyBlobWriter writer)
		{
			writer.WriteMpint(this.exponent);
			writer.WriteMpint(this.modulus);
		}
	}
}

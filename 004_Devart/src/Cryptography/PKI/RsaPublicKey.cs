using System;
using Devart.Common;
using Devart.Cryptography;
using Devart.Cryptography.Devart.Data.PostgreSql193205;

namespace Devart.Cryptography.PKI
{
	/// <summary>
	/// RSA public key. WriteTo writes e then n, the order of the ssh-rsa key blob.
	/// </summary>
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
		/// Raw check: s^e mod n must equal expected as an integer, with no padding removed.
		/// </summary>
		public void Verify(byte[] signature, byte[] expected)
		{
			if (BigNumber.k(this.ApplyPublicKey(signature), new BigNumber(expected)))
			{
				throw new k("Failed to verify");
			}
		}
		private BigNumber ApplyPublicKey(byte[] signature)
		{
			return new BigNumber(signature).p(this.exponent, this.modulus);
		}
		public void VerifyDigest(byte[] signature, byte[] digest)
		{
			// Strips PKCS#1 type-1 padding. What remains must be exactly the DigestInfo prefix
			// plus the digest, byte for byte.
			byte[] decoded = Pkcs1Padding.a(this.ApplyPublicKey(signature), 1).k();
			if (decoded.Length != DigestInfoPrefix.a.Length + digest.Length)
			{
				throw new k("result is too short");
			}
			byte[] expected = new byte[decoded.Length];
			global::System.Buffer.BlockCopy((global::System.Array)DigestInfoPrefix.a, 0, (global::System.Array)expected, 0, DigestInfoPrefix.a.Length);
			global::System.Buffer.BlockCopy((global::System.Array)digest, 0, (global::System.Array)expected, DigestInfoPrefix.a.Length, digest.Length);
			if (BinaryHelper.a(expected, decoded) != 0)
			{
				throw new k("failed to verify");
			}
		}
		public override void WriteTo(g writer)
		{
			writer.ac(this.exponent);
			writer.ac(this.modulus);
		}
	}
}

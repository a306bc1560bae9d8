/*
 * Holds a DSA public key (p, q, g, y), writes it to a key blob as four multiple-precision
 * integers, and checks a signature against a digest with the DSA verification equation. A mismatch
 * is reported by throwing SignatureVerificationException, not by a return value.
 */
using System;

namespace Devart.Cryptography.PKI
{
	internal class DsaPublicKey : KeyParameters, IKeyOperations
	{
		private readonly BigNumber prime;
		private readonly BigNumber generator;
		private readonly BigNumber order;
		private readonly BigNumber publicValue;

		public DsaPublicKey(BigNumber prime, BigNumber generator, BigNumber order, BigNumber publicValue)
		{
			this.prime = prime;
			this.generator = generator;
			this.order = order;
			this.publicValue = publicValue;
		}
		public override PublicKeyAlgorithm Algorithm
		{
			get
			{
				return PublicKeyAlgorithm.DSA;
			}
		}
		public BigNumber P
		{
			get
			{
				return this.prime;
			}
		}
		public BigNumber Q
		{
			get
			{
				return this.order;
			}
		}
		public BigNumber G
		{
			get
			{
				return this.generator;
			}
		}
		public BigNumber Y
		{
			get
			{
				return this.publicValue;
			}
		}
		/// <summary>
		/// Writes p, q, g, y in that order, which is not the constructor's parameter order;
		/// whatever reads the blob must expect this sequence.
		/// </summary>
		public override void WriteTo(KeyBlobWriter writer)
		{
			writer.WriteMpint(this.prime);
			writer.WriteMpint(this.order);
			writer.WriteMpint(this.generator);
			writer.WriteMpint(this.publicValue);
		}
		public void Verify(byte[] signature, byte[] digest)
		{
			// The signature is split into two equal halves, r first and then s; with an odd length
			// the final byte goes into neither.
			byte[] rBytes = new byte[signature.Length / 2];
			byte[] sBytes = new byte[signature.Length / 2];
			Array.Copy(signature, 0, rBytes, 0, rBytes.Length);
			Array.Copy(signature, rBytes.Length, sBytes, 0, sBytes.Length);
			BigNumber r = new BigNumber(rBytes);
			BigNumber s = new BigNumber(sBytes);
			// w = s⁻¹ mod q, u1 = digest·w mod q, u2 = r·w mod q, and then v = (g^u1 · y^u2 mod p)
			// mod q must equal r.
			BigNumber w = s.ModInverse(this.order);
			BigNumber u1 = BigNumber.Remainder(BigNumber.Multiply(new BigNumber(digest), w), this.order);
			BigNumber u2 = BigNumber.Remainder(BigNumber.Multiply(r, w), this.order);
			BigNumber v = BigNumber.Remainder(BigNumber.Remainder(BigNumber.Multiply(this.generator.ModPow(u1, this.prime), this.publicValue.ModPow(u2, this.prime)), this.prime), this.order);
			if (BigNumber.NotEqual(v, r))
			{
				throw new SignatureVerificationException("Failed to verify");
			}
		}
	}
}

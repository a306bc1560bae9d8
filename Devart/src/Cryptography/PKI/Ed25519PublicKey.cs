/*
 * Wraps a 32-byte Ed25519 public key and writes it to a key blob as a single string. It verifies
 * 64-byte signatures by hashing R, the key and the message with SHA-512 and reducing that hash. It
 * then combines the decoded key point, the reduced hash and s into a point whose encoding must
 * equal R.
 */
using System;
using System.Security.Cryptography;
using Devart.Cryptography.Ed;

namespace Devart.Cryptography.PKI
{
	internal class Ed25519PublicKey : KeyParameters, IKeyOperations
	{
		private readonly EdDsaCurve curve;
		private readonly byte[] keyBytes;

		public Ed25519PublicKey(byte[] key)
		{
			this.curve = EdDsaCurves.GetCurve("Ed25519");
			// Only the length is checked here; whether the bytes decode to a curve point is found
			// out later, in Verify.
			if (key.Length != 32)
			{
				throw new Exception("Invalid public key.");
			}
			this.keyBytes = key;
		}
		public override PublicKeyAlgorithm Algorithm
		{
			get
			{
				return PublicKeyAlgorithm.ED25519;
			}
		}
		public byte[] KeyBytes
		{
			get
			{
				return this.keyBytes;
			}
		}
		public void Verify(byte[] signature, byte[] message)
		{
			if (signature.Length != 64)
			{
				throw new SignatureVerificationException("Failed to verify: bad signature length.");
			}
			// Rejects a signature whose last byte has any of the bits in 224 set, which are its
			// top three bits, before any curve work is done.
			if ((signature[63] & 224) != 0)
			{
				throw new SignatureVerificationException("Failed to verify: invalid signature.");
			}
			EdPoint publicPoint;
			try
			{
				// A decoding failure is rethrown as SignatureVerificationException, so callers
				// have one exception type to handle.
				publicPoint = this.curve.GetCurve().DecodePoint(this.keyBytes, true);
			}
			catch (Exception ex)
			{
				throw new SignatureVerificationException("Failed to verify: " + ex.Message);
			}
			byte[] rPart = new byte[32];
			byte[] sPart = new byte[32];
			Buffer.BlockCopy(signature, 0, rPart, 0, 32);
			Buffer.BlockCopy(signature, 32, sPart, 0, 32);
			// hashInput is R (the first 32 signature bytes), then the 32 key bytes, then the
			// message, so its length is message.Length + 64.
			byte[] hashInput = new byte[message.Length + signature.Length];
			Buffer.BlockCopy(signature, 0, hashInput, 0, 32);
			Buffer.BlockCopy(this.keyBytes, 0, hashInput, 32, 32);
			Buffer.BlockCopy(message, 0, hashInput, 64, message.Length);
			byte[] hash = null;
			using (SHA512 sha = SHA512.Create())
			{
				hash = sha.ComputeHash(hashInput);
			}
			hash = this.curve.GetScalarOps().Reduce(hash);
			byte[] computed = this.curve.GetBasePoint().MultiplyAndSubtract(publicPoint, hash, sPart).Encode();
			// AreEqual signals a match with 1, so any other value fails verification.
			if (EdByteComparer.AreEqual(rPart, computed) != 1)
			{
				throw new SignatureVerificationException("Failed to verify");
			}
		}
		public override void WriteTo(KeyBlobWriter writer)
		{
			writer.WriteString(this.keyBytes);
		}
		public byte[] ComputeScalar(byte[] data)
		{
			return this.curve.GetScalarOps().Multiply(data, this.keyBytes);
		}
	}
}

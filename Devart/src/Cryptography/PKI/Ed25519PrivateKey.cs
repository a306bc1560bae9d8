/*
 * Holds a 32-byte Ed25519 seed with its public key and signs with SHA-512. The seed's hash gives a
 * clamped scalar and a second half, which is hashed with the message to form the nonce. The
 * signature is the encoded point R followed by S. The two-key constructor checks a supplied public
 * key against one derived from the seed; the seed-only constructor derives it.
 */
using Devart.Cryptography.Ed;
using System;
using System.Security.Cryptography;

namespace Devart.Cryptography.PKI
{
	internal partial class Ed25519PrivateKey : CryptoKeyBase, IKeyMaterial, IKeyOperations
	{
		private Ed25519PublicKey publicKey;

		private byte[] privateKey;

		private EdDsaCurve curve;

		public Ed25519PrivateKey(byte[] privateKey, byte[] publicKey, bool replaceByte0 = true)
		{
			// The curve must be set before the checks, because deriving the public key for
			// comparison uses it.
			curve = EdDsaCurves.GetCurve("Ed25519");
			if (privateKey == null || privateKey.Length != 32)
			{
				throw new Exception("Invalid private key.");
			}
			// A supplied public key must be 32 bytes and equal to the key derived from the seed
			// with the same replaceByte0 setting, otherwise construction fails.
			if (publicKey == null || publicKey.Length != 32 || !IsMatchingPublicKey(publicKey, privateKey, replaceByte0))
			{
				throw new Exception("Invalid public key.");
			}
			this.publicKey = new Ed25519PublicKey(publicKey);
			this.privateKey = privateKey;
		}

		public Ed25519PrivateKey(byte[] privateKey, bool replaceByte0 = true)
		{
			curve = EdDsaCurves.GetCurve("Ed25519");
			if (privateKey.Length != 32)
			{
				throw new Exception("Invalid private key.");
			}
			this.privateKey = privateKey;
			publicKey = new Ed25519PublicKey(DerivePublicKey(privateKey, replaceByte0));
		}

		public override PublicKeyAlgorithm GetAlgorithm()
		{
			return PublicKeyAlgorithm.ED25519;
		}

		public override KeyParameters GetParameters()
		{
			return publicKey;
		}

		public byte[] GetPrivateKey()
		{
			return privateKey;
		}

		public byte[] Sign(byte[] data)
		{
			using (SHA512 hashAlgorithm = SHA512.Create())
			{
				EdScalarOps scalarOps = curve.GetScalarOps();
				byte[] hash = hashAlgorithm.ComputeHash(privateKey);
				// Clamping clears the three low bits, clears bit 255 and sets bit 254 of the
				// scalar.
				hash[0] &= 248;
				hash[31] &= 63;
				hash[31] |= 64;
				int dataLength = data.Length;
				// Buffer layout: a 32-byte slot for R, then 32 bytes holding the hash's second
				// half, then the message. The nonce hashes from byte 32 onward, which is that
				// second half followed by the message.
				byte[] buffer = new byte[64 + dataLength];
				Buffer.BlockCopy(data, 0, buffer, 64, dataLength);
				Buffer.BlockCopy(hash, 32, buffer, 32, 32);
				byte[] nonce = hashAlgorithm.ComputeHash(buffer, 32, buffer.Length - 32);
				nonce = scalarOps.Reduce(nonce);
				byte[] encodedR = curve.GetBasePoint().Multiply(nonce).Encode();
				// The same buffer is reused: R and the public key overwrite its first 64 bytes, so
				// the challenge hashes R, the public key and the message in that order.
				Buffer.BlockCopy(encodedR, 0, buffer, 0, encodedR.Length);
				Buffer.BlockCopy(publicKey.KeyBytes, 0, buffer, 32, 32);
				byte[] challenge = hashAlgorithm.ComputeHash(buffer);
				challenge = scalarOps.Reduce(challenge);
				byte[] s = scalarOps.MultiplyAdd(challenge, hash, nonce);
				// The 64-byte signature is R, taken from the buffer's first 32 bytes, followed by
				// the first 32 bytes of s.
				byte[] signature = new byte[64];
				Buffer.BlockCopy(buffer, 0, signature, 0, 32);
				Buffer.BlockCopy(s, 0, signature, 32, 32);
				return signature;
			}
		}

		public void Initialize(byte[] data, byte[] signature)
		{
			publicKey.Verify(data, signature);
		}

		private byte[] DerivePublicKey(byte[] seed, bool hashSeed)
		{
			byte[] hash;
			byte[] publicKey;
			// With hashSeed set, the public key is the base point multiplied by the clamped
			// SHA-512 hash of the seed, then encoded.
			if (hashSeed)
			{
				using (SHA512 hashAlgorithm = SHA512.Create())
				{
					hash = hashAlgorithm.ComputeHash(seed);
					hash[0] &= 248;
					hash[31] &= 63;
					hash[31] |= 64;
					publicKey = curve.GetBasePoint().Multiply(hash).Encode();
				}
			}
			else
			{
				return curve.GetScalarOps().Reduce(seed, EdEncodingFormat.g);
			}
			return publicKey;
		}

		private bool IsMatchingPublicKey(byte[] publicKey, byte[] seed, bool hashSeed)
		{
			byte[] derived = DerivePublicKey(seed, hashSeed);
			if (publicKey.Length != derived.Length)
			{
				return false;
			}
			// AreEqual returns 1 on a match; the length check above handles a derived value of a
			// different size.
			return EdByteComparer.AreEqual(derived, publicKey) == 1;
		}
	}
}

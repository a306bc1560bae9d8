/*
 * Holds an RSA private key (d, p, q and the inverse of p mod q) together with its public key.
 * Decrypt applies the private exponent through the Chinese remainder theorem. Sign hashes with
 * SHA-1, prefixes the DigestInfo bytes, pads to the modulus byte length with Pkcs1Padding and runs
 * the result through Decrypt. Verification goes to the public key, and Generate builds new keys.
 */
using System;
using System.Security.Cryptography;

namespace Devart.Cryptography.PKI
{
	internal partial class RsaPrivateKey : CryptoKeyBase, IKeyMaterial, IKeyOperations
	{
		private RsaPublicKey publicKey;

		private BigNumber privateExponent;

		private BigNumber inverseQ;

		private BigNumber primeP;

		private BigNumber primeQ;

		public RsaPrivateKey(BigNumber exponent, BigNumber d, BigNumber modulus, BigNumber qinv, BigNumber p, BigNumber q)
		{
			publicKey = new RsaPublicKey(exponent, modulus);
			privateExponent = d;
			inverseQ = qinv;
			primeP = p;
			primeQ = q;
		}

		public BigNumber GetPrivateExponent()
		{
			return privateExponent;
		}

		public BigNumber GetInverseQ()
		{
			return inverseQ;
		}

		public BigNumber GetPrimeP()
		{
			return primeP;
		}

		public BigNumber GetPrimeQ()
		{
			return primeQ;
		}

		public override PublicKeyAlgorithm GetAlgorithm()
		{
			return PublicKeyAlgorithm.RSA;
		}

		public byte[] Decrypt(byte[] data)
		{
			// The CRT exponents are recomputed on every call rather than stored.
			BigNumber dp = ComputeCrtExponent(privateExponent, primeP);
			BigNumber dq = ComputeCrtExponent(privateExponent, primeQ);
			return ModPowCrt(new BigNumber(data), dp, dq).ToByteArrayUnsigned();
		}

		public void Initialize(byte[] data, byte[] signature)
		{
			publicKey.Verify(data, signature);
		}

		public byte[] Sign(byte[] data)
		{
			byte[] hash = new SHA1CryptoServiceProvider().ComputeHash(data);
			byte[] digestInfo = new byte[hash.Length + DigestInfoPrefix.Sha1.Length];
			Array.Copy(DigestInfoPrefix.Sha1, 0, digestInfo, 0, DigestInfoPrefix.Sha1.Length);
			Array.Copy(hash, 0, digestInfo, DigestInfoPrefix.Sha1.Length, hash.Length);
			BigNumber message = new BigNumber(digestInfo);
			// The padded length is the modulus size in bytes, rounded up: a 2047-bit modulus gives
			// 256.
			int length = (publicKey.Modulus.GetBitLength() + 7) / 8;
			message = Pkcs1Padding.Pad(message, length);
			return Decrypt(message.ToByteArrayUnsigned());
		}

		/// <summary>
		/// Garner recombination: mp = c^dp mod p, mq = c^dq mod q, h = (mq − mp)·inverseQ mod q,
		/// result = mp + h·p. This needs inverseQ to be p⁻¹ mod q. Example with p = 3, q = 5, mp =
		/// 2, mq = 4: h = 2·2 mod 5 = 4, result = 4·3 + 2 = 14.
		/// </summary>
		private BigNumber ModPowCrt(BigNumber value, BigNumber dp, BigNumber dq)
		{
			BigNumber mp = BigNumber.Remainder(value, primeP).ModPow(dp, primeP);
			BigNumber mq = BigNumber.Remainder(value, primeQ).ModPow(dq, primeQ);
			// Equal residues already satisfy both congruences, so mp is the answer as it is.
			if (BigNumber.AreEqual(mp, mq))
			{
				return mp;
			}
			BigNumber h = BigNumber.Remainder(BigNumber.Subtract(mq, mp), primeQ);
			// When mq < mp the difference is negative, and a negative remainder is moved into [0,
			// q) by adding q.
			if (h.IsNegative())
			{
				h = BigNumber.Add(h, primeQ);
			}
			h = BigNumber.Remainder(BigNumber.Multiply(h, inverseQ), primeQ);
			return BigNumber.Add(BigNumber.Multiply(h, primeP), mp);
		}

		public override KeyParameters GetParameters()
		{
			return publicKey;
		}

		/// <summary>
		/// Reducing d mod (prime − 1) gives the same power modulo that prime, by Fermat's little
		/// theorem, and keeps the exponent smaller.
		/// </summary>
		private static BigNumber ComputeCrtExponent(BigNumber d, BigNumber prime)
		{
			BigNumber primeMinusOne = BigNumber.Subtract(prime, new BigNumber(1L));
			return BigNumber.Remainder(d, primeMinusOne);
		}

		public RSAParameters ExportParameters()
		{
			RSAParameters result = default(RSAParameters);
			result.D = privateExponent.ToByteArrayUnsigned();
			result.Exponent = publicKey.Exponent.ToByteArrayUnsigned();
			result.Modulus = publicKey.Modulus.ToByteArrayUnsigned();
			result.P = primeQ.ToByteArrayUnsigned();
			result.Q = primeP.ToByteArrayUnsigned();
			BigNumber dp = ComputeCrtExponent(privateExponent, primeP);
			BigNumber dq = ComputeCrtExponent(privateExponent, primeQ);
			result.DP = dq.ToByteArrayUnsigned();
			result.DQ = dp.ToByteArrayUnsigned();
			result.InverseQ = inverseQ.ToByteArrayUnsigned();
			return result;
		}

		public static RsaPrivateKey Generate(int bits, Random random)
		{
			BigNumber one = new BigNumber(1L);
			BigNumber p = null;
			BigNumber q = null;
			BigNumber temp = null;
			BigNumber qMinusOne = null;
			BigNumber phi = null;
			BigNumber gcd = null;
			BigNumber exponent = null;
			BigNumber d = null;
			BigNumber qinv = null;
			BigNumber modulus = null;
			bool found = false;
			while (!found)
			{
				// p gets half the bits and q the rest: 1024 gives 512 and 512, and 1025 gives 512
				// and 513.
				p = BigNumber.GenerateProbablePrime(bits / 2, 64, random);
				q = BigNumber.GenerateProbablePrime(bits - bits / 2, 64, random);
				// A zero p is treated as a failed draw and the loop retries.
				if (!BigNumber.AreEqual(p, BigNumber.FromInt32(0)))
				{
					if (BigNumber.LessThan(q, p))
					{
						temp = q;
						q = p;
						p = temp;
					}
					temp = p.Gcd(q);
					// Continues only when gcd(p, q) = 1, so a pair with p equal to q is rejected
					// and redrawn.
					if (!BigNumber.NotEqual(temp, one))
					{
						BigNumber pMinusOne = BigNumber.Subtract(p, one);
						qMinusOne = BigNumber.Subtract(q, one);
						phi = BigNumber.Multiply(pMinusOne, qMinusOne);
						gcd = pMinusOne.Gcd(qMinusOne);
						BigNumber.Divide(phi, gcd);
						// The exponent starts at 2^5 − 1 = 31 and grows by 2 before each test, so
						// the candidates are 33, 35, 37, and so on, until one is coprime with phi
						// = (p−1)(q−1).
						exponent = BigNumber.ShiftLeft(one, 5);
						exponent = BigNumber.Subtract(exponent, one);
						do
						{
							exponent = BigNumber.Add(exponent, BigNumber.Add(one, one));
							temp = exponent.Gcd(phi);
						}
						while (BigNumber.NotEqual(temp, one));
						d = exponent.ModInverse(phi);
						modulus = BigNumber.Multiply(p, q);
						// qinv is p⁻¹ mod q, the value ModPowCrt's recombination multiplies by.
						qinv = p.ModInverse(q);
						found = true;
					}
				}
			}
			return new RsaPrivateKey(exponent, d, modulus, qinv, p, q);
		}
	}
}

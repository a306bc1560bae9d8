/*
 * Holds a DSA private value with its public key, signs hashes, passes verification to the public
 * key and generates new keys. Generation picks a 160-bit prime q and searches for a prime p of the
 * requested size with p−1 divisible by 2q. It then derives a generator g whose order divides q,
 * draws x in [1, q−1] and computes y = g^x mod p.
 */
using System;
using System.Security.Cryptography;

namespace Devart.Cryptography.PKI
{
	internal partial class DsaPrivateKey : CryptoKeyBase, IKeyMaterial, IKeyOperations
	{
		private DsaPublicKey publicKey;

		private BigNumber privateValue;

		public DsaPrivateKey(BigNumber p, BigNumber g, BigNumber q, BigNumber y, BigNumber x)
		{
			publicKey = new DsaPublicKey(p, g, q, y);
			privateValue = x;
		}

		public override PublicKeyAlgorithm GetAlgorithm()
		{
			return PublicKeyAlgorithm.DSA;
		}

		public override KeyParameters GetParameters()
		{
			return publicKey;
		}

		public BigNumber GetPrivateValue()
		{
			return privateValue;
		}

		public byte[] Sign(byte[] hash)
		{
			// k is a fresh per-signature value in [1, q−1] drawn from the system RNG.
			BigNumber k = GenerateInRange(publicKey.Q);
			BigNumber r = BigNumber.Remainder(publicKey.G.ModPow(k, publicKey.P), publicKey.Q);
			// s = k⁻¹·(H + x·r) mod q, where H is the BigNumber built from the hash bytes.
			BigNumber s = BigNumber.Remainder(BigNumber.Multiply(k.ModInverse(publicKey.Q), BigNumber.Add(new BigNumber(hash), BigNumber.Multiply(privateValue, r))), publicKey.Q);
			// The signature has two halves of hash.Length bytes each, with r and s right-aligned
			// and zero-padded on the left; a 20-byte hash gives a 40-byte signature.
			byte[] signature = new byte[hash.Length * 2];
			byte[] rBytes = r.ToByteArrayUnsigned();
			byte[] sBytes = s.ToByteArrayUnsigned();
			Array.Copy(rBytes, 0, signature, hash.Length - rBytes.Length, rBytes.Length);
			Array.Copy(sBytes, 0, signature, hash.Length * 2 - sBytes.Length, sBytes.Length);
			return signature;
		}

		public void Initialize(byte[] data, byte[] signature)
		{
			// Verification goes to the public key, which holds p, q, g and y.
			publicKey.Verify(data, signature);
		}

		public static DsaPrivateKey Generate(int bits, Random random)
		{
			BigNumber one = new BigNumber(1L);
			BigNumber[] primes = GeneratePrimes((uint)bits, 160, random);
			BigNumber p = primes[0];
			BigNumber q = primes[1];
			BigNumber g = FindGenerator(q, p, random);
			BigNumber x;
			// Redraws until 1 ≤ x < q.
			do
			{
				x = GenerateInRange(q);
			}
			while (BigNumber.LessThan(x, one) || BigNumber.GreaterOrEqual(x, q));
			BigNumber y = g.ModPow(x, p);
			return new DsaPrivateKey(p, g, q, y, x);
		}

		private static BigNumber GenerateInRange(BigNumber q)
		{
			BigNumber one = new BigNumber(1L);
			// Draws 8 bytes (64 bits) more than q's length before reducing mod q, so the reduced
			// values are spread close to evenly; a 160-bit q uses 20 + 8 = 28 bytes.
			byte[] bytes = new byte[(q.GetBitLength() + 7) / 8 + 8];
			BigNumber value;
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				do
				{
					rng.GetBytes(bytes);
					value = BigNumber.Remainder(new BigNumber(bytes), q);
				}
				while (BigNumber.LessThan(value, one));
			}
			return value;
		}

		private static BigNumber[] GeneratePrimes(uint bits, int qBits, Random random)
		{
			BigNumber one = new BigNumber(1L);
			// Small primes from this sieve let candidates with small factors be rejected cheaply,
			// before the costly probabilistic test.
			PrimeSieve sieve = new PrimeSieve(16000);
			uint count = sieve.GetListLength() - 1u;
			BigNumber p = null;
			BigNumber q = null;
			q = BigNumber.GenerateProbablePrime(qBits, 20, random);
			long[] smallPrimes = new long[count];
			long[] steps = new long[count];
			long[] residues = new long[count];
			int i = 0;
			int prime = 2;
			// Collects the sieve's primes, starting at 2, until NextPrime returns 0.
			while (prime != 0)
			{
				smallPrimes[i] = prime;
				prime = sieve.NextPrime(prime);
				i++;
			}
			for (i = 0; i < count; i++)
			{
				// steps[i] = 2q mod smallPrimes[i], the amount a candidate's residue grows each
				// time 2q is added.
				steps[i] = BigNumber.Remainder(q, new BigNumber(smallPrimes[i])).ToInt64() * 2L % smallPrimes[i];
			}
			while (true)
			{
				BigNumber candidate = new BigNumber();
				// The top bit is forced so the candidate has the full bit count. It is then moved
				// down to the nearest value ≡ 1 mod 2q, so every p = candidate + 2q·i has q
				// dividing p−1.
				candidate.SetRandomBits((int)bits, random);
				candidate.SetBit(bits - 1u);
				BigNumber offset = BigNumber.ShiftLeft(q, 1);
				BigNumber twoQ = BigNumber.Remainder(candidate, offset);
				candidate = BigNumber.Subtract(candidate, twoQ);
				candidate = BigNumber.Add(candidate, one);
				// The subtraction can clear the top bit; such candidates are dropped and a new
				// random one is drawn.
				if (candidate.GetBitLength() > (long)(bits - 1u))
				{
					int j;
					for (j = 0; j < count; j++)
					{
						residues[j] = BigNumber.Remainder(candidate, new BigNumber(smallPrimes[j])).ToInt64();
					}
					twoQ = BigNumber.ShiftLeft(q, 1);
					// Sieves up to 2^24 values candidate + 2q·i. residues[j] tracks the value mod
					// smallPrimes[j] and grows by steps[j] each round. It stays below twice the
					// prime, so one subtraction reduces it, and a zero means a small factor, found
					// without any BigNumber division.
					for (i = 0; i < 16777216; i++)
					{
						bool noSmallFactor = true;
						// Index 0 (the prime 2) is skipped because every candidate is odd: it is 1
						// more than a multiple of the even 2q.
						for (j = 1; j < count; j++)
						{
							long smallPrime = smallPrimes[j];
							long residue = residues[j];
							if (residue >= smallPrime)
							{
								residue -= smallPrime;
							}
							if (residue == 0L)
							{
								noSmallFactor = false;
							}
							residues[j] = residue + steps[j];
						}
						if (noSmallFactor)
						{
							offset = BigNumber.Multiply(twoQ, new BigNumber((long)i));
							p = BigNumber.Add(candidate, offset);
							// Only sieve survivors get the probabilistic test, and p must not
							// exceed the requested bit count.
							if (p.GetBitLength() <= (long)bits && p.IsProbablePrime(20))
							{
								break;
							}
						}
					}
					// If all 2^24 offsets fail, the outer loop draws a fresh random candidate.
					if (i < 16777216)
					{
						break;
					}
				}
			}
			return new BigNumber[2]
			{
				p,
				q
			};
		}

		/// <summary>
		/// Returns null unless q divides p−1. Otherwise it raises random values to (p−1)/q mod p
		/// and retries while the result is 1; the final check g^q mod p = 1 must hold, or null is
		/// returned.
		/// </summary>
		private static BigNumber FindGenerator(BigNumber q, BigNumber p, Random random)
		{
			BigNumber one = new BigNumber(1L);
			BigNumber pMinusOne = BigNumber.Subtract(p, new BigNumber(1L));
			BigNumber cofactor = BigNumber.Remainder(pMinusOne, q);
			if (cofactor.ToInt64() != 0L)
			{
				return null;
			}
			cofactor = BigNumber.Divide(pMinusOne, q);
			BigNumber g;
			do
			{
				g = new BigNumber();
				g.SetRandomBits(p.GetBitLength(), random);
				g = BigNumber.Remainder(g, p);
				g = g.ModPow(cofactor, p);
			}
			while (!BigNumber.NotEqual(g, one));
			pMinusOne = g.ModPow(q, p);
			if (BigNumber.NotEqual(pMinusOne, one))
			{
				return null;
			}
			return g;
		}
	}
}

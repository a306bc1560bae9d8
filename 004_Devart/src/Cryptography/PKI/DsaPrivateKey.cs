using Devart.Cryptography.Devart.Data.PostgreSql193205;
using System;
using System.Security.Cryptography;

namespace Devart.Cryptography.PKI
{
	internal partial class DsaPrivateKey : CryptoKeyBase, IKeyMaterial, IKeyOperations
	{
		private DsaPublicKey cmb;

		private BigNumber privateValue;

		public DsaPrivateKey(BigNumber p, BigNumber g, BigNumber q, BigNumber y, BigNumber x)
		{
			cmb = new DsaPublicKey(p, g, q, y);
			privateValue = x;
		}

		public override PublicKeyAlgorithm GetAlgorithm()
		{
			return PublicKeyAlgorithm.DSA;
		}

		public override KeyParameters GetParameters()
		{
			return cmb;
		}

		public BigNumber GetPrivateValue()
		{
			return privateValue;
		}

		public byte[] Sign(byte[] hash)
		{
			BigNumber k = GenerateInRange(cmb.Q);
			BigNumber r = BigNumber.e(cmb.G.p(k, cmb.P), cmb.Q);
			BigNumber s = BigNumber.e(BigNumber.m(k.i(cmb.Q), BigNumber.o(new BigNumber(hash), BigNumber.m(privateValue, r))), cmb.Q);
			byte[] signature = new byte[hash.Length * 2];
			byte[] rBytes = r.k();
			byte[] sBytes = s.k();
			Array.Copy(rBytes, 0, signature, hash.Length - rBytes.Length, rBytes.Length);
			Array.Copy(sBytes, 0, signature, hash.Length * 2 - sBytes.Length, sBytes.Length);
			return signature;
		}

		public void Initialize(byte[] data, byte[] signature)
		{
			cmb.Verify(data, signature);
		}

		public static DsaPrivateKey Generate(int bits, Random random)
		{
			BigNumber one = new BigNumber(1L);
			BigNumber[] primes = GeneratePrimes((uint)bits, 160, random);
			BigNumber p = primes[0];
			BigNumber q = primes[1];
			BigNumber g = FindGenerator(q, p, random);
			BigNumber x;
			do
			{
				x = GenerateInRange(q);
			}
			while (BigNumber.i(x, one) || BigNumber.j(x, q));
			BigNumber y = g.p(x, p);
			return new DsaPrivateKey(p, g, q, y, x);
		}

		private static BigNumber GenerateInRange(BigNumber q)
		{
			BigNumber one = new BigNumber(1L);
			byte[] bytes = new byte[(q.f() + 7) / 8 + 8];
			BigNumber value;
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				do
				{
					rng.GetBytes(bytes);
					value = BigNumber.e(new BigNumber(bytes), q);
				}
				while (BigNumber.i(value, one));
			}
			return value;
		}

		private static BigNumber[] GeneratePrimes(uint bits, int qBits, Random random)
		{
			BigNumber one = new BigNumber(1L);
			l sieve = new l(16000);
			uint count = sieve.a() - 1u;
			BigNumber p = null;
			BigNumber q = null;
			q = BigNumber.cej(qBits, 20, random);
			long[] smallPrimes = new long[count];
			long[] steps = new long[count];
			long[] residues = new long[count];
			int i = 0;
			int prime = 2;
			while (prime != 0)
			{
				smallPrimes[i] = prime;
				prime = sieve.a(prime);
				i++;
			}
			for (i = 0; i < count; i++)
			{
				steps[i] = BigNumber.e(q, new BigNumber(smallPrimes[i])).j() * 2L % smallPrimes[i];
			}
			while (true)
			{
				BigNumber candidate = new BigNumber();
				candidate.cej((int)bits, random);
				candidate.b(bits - 1u);
				BigNumber offset = BigNumber.b(q, 1);
				BigNumber twoQ = BigNumber.e(candidate, offset);
				candidate = BigNumber.n(candidate, twoQ);
				candidate = BigNumber.o(candidate, one);
				if (candidate.f() > (long)(bits - 1u))
				{
					int j;
					for (j = 0; j < count; j++)
					{
						residues[j] = BigNumber.e(candidate, new BigNumber(smallPrimes[j])).j();
					}
					twoQ = BigNumber.b(q, 1);
					for (i = 0; i < 16777216; i++)
					{
						bool noSmallFactor = true;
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
							offset = BigNumber.m(twoQ, new BigNumber((long)i));
							p = BigNumber.o(candidate, offset);
							if (p.f() <= (long)bits && p.f(20))
							{
								break;
							}
						}
					}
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

		private static BigNumber FindGenerator(BigNumber q, BigNumber p, Random random)
		{
			BigNumber one = new BigNumber(1L);
			BigNumber pMinusOne = BigNumber.n(p, new BigNumber(1L));
			BigNumber cofactor = BigNumber.e(pMinusOne, q);
			if (cofactor.j() != 0L)
			{
				return null;
			}
			cofactor = BigNumber.f(pMinusOne, q);
			BigNumber g;
			do
			{
				g = new BigNumber();
				g.cej(p.f(), random);
				g = BigNumber.e(g, p);
				g = g.p(cofactor, p);
			}
			while (!BigNumber.k(g, one));
			pMinusOne = g.p(q, p);
			if (BigNumber.k(pMinusOne, one))
			{
				return null;
			}
			return g;
		}
	}
}

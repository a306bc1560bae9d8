using Devart.Cryptography.Devart.Data.PostgreSql193205;
using System;
using System.Security.Cryptography;

namespace Devart.Cryptography.PKI
{
	internal partial class RsaPrivateKey : CryptoKeyBase, IKeyMaterial, IKeyOperations
	{
		private RsaPublicKey clw;

		private BigNumber privateExponent;

		private BigNumber inverseQ;

		private BigNumber primeP;

		private BigNumber primeQ;

		public RsaPrivateKey(BigNumber exponent, BigNumber d, BigNumber modulus, BigNumber qinv, BigNumber p, BigNumber q)
		{
			clw = new RsaPublicKey(exponent, modulus);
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
			BigNumber dp = ComputeCrtExponent(privateExponent, primeP);
			BigNumber dq = ComputeCrtExponent(privateExponent, primeQ);
			return ModPowCrt(new BigNumber(data), dp, dq).k();
		}

		public void Initialize(byte[] data, byte[] signature)
		{
			clw.Verify(data, signature);
		}

		public byte[] Sign(byte[] data)
		{
			byte[] hash = new SHA1CryptoServiceProvider().ComputeHash(data);
			byte[] digestInfo = new byte[hash.Length + DigestInfoPrefix.a.Length];
			Array.Copy(DigestInfoPrefix.a, 0, digestInfo, 0, DigestInfoPrefix.a.Length);
			Array.Copy(hash, 0, digestInfo, DigestInfoPrefix.a.Length, hash.Length);
			BigNumber message = new BigNumber(digestInfo);
			int length = (clw.Modulus.f() + 7) / 8;
			message = Pkcs1Padding.b(message, length);
			return Decrypt(message.k());
		}

		private BigNumber ModPowCrt(BigNumber value, BigNumber dp, BigNumber dq)
		{
			BigNumber mp = BigNumber.e(value, primeP).p(dp, primeP);
			BigNumber mq = BigNumber.e(value, primeQ).p(dq, primeQ);
			if (BigNumber.l(mp, mq))
			{
				return mp;
			}
			BigNumber h = BigNumber.e(BigNumber.n(mq, mp), primeQ);
			if (h.cej())
			{
				h = BigNumber.o(h, primeQ);
			}
			h = BigNumber.e(BigNumber.m(h, inverseQ), primeQ);
			return BigNumber.o(BigNumber.m(h, primeP), mp);
		}

		public override KeyParameters GetParameters()
		{
			return clw;
		}

		private static BigNumber ComputeCrtExponent(BigNumber d, BigNumber prime)
		{
			BigNumber primeMinusOne = BigNumber.n(prime, new BigNumber(1L));
			return BigNumber.e(d, primeMinusOne);
		}

		public System.Security.Cryptography.RSAParameters ExportParameters()
		{
			RSAParameters result = default(RSAParameters);
			result.D = privateExponent.k();
			result.Exponent = clw.Exponent.k();
			result.Modulus = clw.Modulus.k();
			result.P = primeQ.k();
			result.Q = primeP.k();
			BigNumber dp = ComputeCrtExponent(privateExponent, primeP);
			BigNumber dq = ComputeCrtExponent(privateExponent, primeQ);
			result.DP = dq.k();
			result.DQ = dp.k();
			result.InverseQ = inverseQ.k();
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
				p = BigNumber.cej(bits / 2, 64, random);
				q = BigNumber.cej(bits - bits / 2, 64, random);
				if (!BigNumber.l(p, BigNumber.cej(0)))
				{
					if (BigNumber.i(q, p))
					{
						temp = q;
						q = p;
						p = temp;
					}
					temp = p.h(q);
					if (!BigNumber.k(temp, one))
					{
						BigNumber pMinusOne = BigNumber.n(p, one);
						qMinusOne = BigNumber.n(q, one);
						phi = BigNumber.m(pMinusOne, qMinusOne);
						gcd = pMinusOne.h(qMinusOne);
						BigNumber.f(phi, gcd);
						exponent = BigNumber.b(one, 5);
						exponent = BigNumber.n(exponent, one);
						do
						{
							exponent = BigNumber.o(exponent, BigNumber.o(one, one));
							temp = exponent.h(phi);
						}
						while (BigNumber.k(temp, one));
						d = exponent.i(phi);
						modulus = BigNumber.m(p, q);
						qinv = p.i(q);
						found = true;
					}
				}
			}
			return new RsaPrivateKey(exponent, d, modulus, qinv, p, q);
		}
	}
}

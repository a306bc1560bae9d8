/*
 * Prime-field arithmetic for the Ed code: a bit count, a modulus decoded little-endian, reduction
 * into range and inversion.
 */
using System.Numerics;

namespace Devart.Cryptography.Ed
{
	internal class EdField
	{
		private readonly int bits;

		private readonly BigInteger modulus;

		private readonly EdHashFunction encoding;

		public EdField(int bits, byte[] modulus, EdHashFunction encoding)
		{
			this.bits = bits;
			this.encoding = encoding;
			this.modulus = encoding.Decode(modulus);
		}

		public int GetBits()
		{
			return bits;
		}

		public BigInteger Decode(byte[] data)
		{
			return encoding.Decode(data);
		}

		public BigInteger Modulus => modulus;

		public EdHashFunction Encoding => encoding;

		public BigInteger Reduce(BigInteger value)
		{
			BigInteger result = BigInteger.Remainder(value, modulus);
			// The remainder keeps the dividend's sign, so negative results are lifted: -3 mod 7
			// gives -3, then 4.
			return result.Sign < 0 ? result + modulus : result;
		}

		public BigInteger Invert(BigInteger value)
		{
			// Inverts by Fermat's little theorem, which holds only for a prime modulus; zero maps
			// to zero.
			return BigInteger.ModPow(value, modulus - 2, modulus);
		}
	}
}

/*
 * Wraps System.Numerics.BigInteger behind an arithmetic API whose byte conversions use unsigned
 * big-endian order. It adds Miller-Rabin primality testing over a fixed table of small primes, a
 * modular inverse by the extended Euclidean algorithm, and random prime generation built from
 * SetRandomBits and IsProbablePrime. The static helpers each return a new instance; SetRandomBits
 * and SetBit are the only instance methods that change a value in place.
 */
using System;
using System.Numerics;

namespace Devart.Cryptography
{
	internal class BigNumber
	{
		/// <summary>
		/// Serves both as trial divisors and as Miller-Rabin bases; its length of 25 also caps the
		/// number of rounds.
		/// </summary>
		private static readonly int[] SmallPrimes = { 2, 3, 5, 7, 11, 13, 17, 19, 23, 29, 31, 37, 41, 43, 47, 53, 59, 61, 67, 71, 73, 79, 83, 89, 97 };

		private BigInteger value;

		public BigNumber()
		{
		}

		public BigNumber(long value)
		{
			this.value = value;
		}

		public BigNumber(byte[] data)
		{
			// The input is big-endian unsigned. Reversing it into a buffer one byte longer leaves
			// a zero top byte, so {0x80} reads as 128, not -128.
			byte[] little = new byte[data.Length + 1];
			for (int i = 0; i < data.Length; i++)
			{
				little[i] = data[data.Length - 1 - i];
			}
			value = new BigInteger(little);
		}

		private BigNumber(BigInteger value)
		{
			this.value = value;
		}

		public BigNumber ModPow(BigNumber exponent, BigNumber modulus)
		{
			return new BigNumber(BigInteger.ModPow(value, exponent.value, modulus.value));
		}

		public byte[] ToByteArrayUnsigned()
		{
			// Drops the sign, strips the high zero bytes and reverses to big-endian: 128 gives
			// {0x80}, and zero gives an empty array.
			byte[] little = BigInteger.Abs(value).ToByteArray();
			int length = little.Length;
			while (length > 0 && little[length - 1] == 0)
			{
				length--;
			}
			byte[] result = new byte[length];
			for (int i = 0; i < length; i++)
			{
				result[i] = little[length - 1 - i];
			}
			return result;
		}

		public int GetBitLength()
		{
			byte[] bytes = ToByteArrayUnsigned();
			if (bytes.Length == 0)
			{
				return 0;
			}
			// Counts the full bytes below the top one, then the top byte's significant bits:
			// {0x01, 0xFF} gives 8 + 1 = 9.
			int bits = (bytes.Length - 1) * 8;
			for (int top = bytes[0]; top != 0; top >>= 1)
			{
				bits++;
			}
			return bits;
		}

		public bool IsProbablePrime(int certainty)
		{
			// Values below 2, negatives included, are not prime. The table then settles small
			// primes and values with small factors.
			if (value < 2)
			{
				return false;
			}
			foreach (int prime in SmallPrimes)
			{
				if (value == prime)
				{
					return true;
				}
				if (value % prime == 0)
				{
					return false;
				}
			}
			BigInteger minusOne = value - 1;
			BigInteger odd = minusOne;
			int shifts = 0;
			// Writes value - 1 as odd * 2^shifts, the form the Miller-Rabin rounds need.
			while (odd.IsEven)
			{
				odd >>= 1;
				shifts++;
			}
			// Runs (certainty + 1) / 2 rounds, at least one and at most 25: certainty 10 uses the
			// bases 2, 3, 5, 7 and 11.
			int rounds = Math.Min(Math.Max((certainty + 1) / 2, 1), SmallPrimes.Length);
			for (int i = 0; i < rounds; i++)
			{
				BigInteger x = BigInteger.ModPow(SmallPrimes[i], odd, value);
				if (x.IsOne || x == minusOne)
				{
					continue;
				}
				int s = 1;
				for (; s < shifts; s++)
				{
					x = BigInteger.ModPow(x, 2, value);
					if (x == minusOne)
					{
						break;
					}
				}
				// No square reached value - 1, so this base proves that the value is composite.
				if (s >= shifts)
				{
					return false;
				}
			}
			return true;
		}

		public BigNumber Gcd(BigNumber other)
		{
			return new BigNumber(BigInteger.GreatestCommonDivisor(value, other.value));
		}

		public BigNumber ModInverse(BigNumber modulus)
		{
			BigInteger m = modulus.value;
			// The value is first brought into [0, m), so negative inputs also work; only the t
			// coefficients are tracked.
			BigInteger r0 = m, r1 = ((value % m) + m) % m, t0 = 0, t1 = 1;
			while (!r1.IsZero)
			{
				BigInteger q = r0 / r1;
				BigInteger r = r0 - q * r1;
				r0 = r1;
				r1 = r;
				BigInteger t = t0 - q * t1;
				t0 = t1;
				t1 = t;
			}
			if (!r0.IsOne)
			{
				throw new ArithmeticException("No inverse.");
			}
			// Example for 3 mod 7: the remainders 7, 3, 1 leave t0 = -2, which is shifted to 5,
			// and 3 * 5 = 15 ≡ 1. A final gcd other than 1 throws above.
			return new BigNumber(t0.Sign < 0 ? t0 + m : t0);
		}

		public long ToInt64()
		{
			// Throws OverflowException when the value does not fit in a long.
			return (long)value;
		}

		public void SetRandomBits(int bits, Random random)
		{
			byte[] bytes = new byte[(bits + 7) / 8];
			random.NextBytes(bytes);
			if (bytes.Length > 0 && bits % 8 != 0)
			{
				// The first byte is the most significant, so masking it keeps the value below
				// 2^bits: for 12 bits there are two bytes, and the first is ANDed with 0x0F.
				bytes[0] &= (byte)((1 << (bits % 8)) - 1);
			}
			value = new BigNumber(bytes).value;
		}

		public void SetBit(uint bit)
		{
			value |= BigInteger.One << (int)bit;
		}

		public bool IsNegative()
		{
			return value.Sign < 0;
		}

		public static bool NotEqual(BigNumber x, BigNumber y)
		{
			return x.value != y.value;
		}

		public static bool AreEqual(BigNumber x, BigNumber y)
		{
			return x.value == y.value;
		}

		public static bool LessThan(BigNumber x, BigNumber y)
		{
			return x.value < y.value;
		}

		public static bool GreaterOrEqual(BigNumber x, BigNumber y)
		{
			return x.value >= y.value;
		}

		public static BigNumber Remainder(BigNumber x, BigNumber y)
		{
			// The remainder takes the dividend's sign, and Divide truncates toward zero.
			return new BigNumber(BigInteger.Remainder(x.value, y.value));
		}

		public static BigNumber Multiply(BigNumber x, BigNumber y)
		{
			return new BigNumber(x.value * y.value);
		}

		public static BigNumber Subtract(BigNumber x, BigNumber y)
		{
			return new BigNumber(x.value - y.value);
		}

		public static BigNumber Add(BigNumber x, BigNumber y)
		{
			return new BigNumber(x.value + y.value);
		}

		public static BigNumber Divide(BigNumber x, BigNumber y)
		{
			return new BigNumber(BigInteger.Divide(x.value, y.value));
		}

		public static BigNumber ShiftLeft(BigNumber x, int shift)
		{
			return new BigNumber(x.value << shift);
		}

		public static BigNumber GenerateProbablePrime(int bits, int certainty, Random random)
		{
			while (true)
			{
				BigNumber candidate = new BigNumber();
				candidate.SetRandomBits(bits, random);
				// Setting the top two bits fixes the highest set bit at bits - 1, and setting the
				// low bit makes the candidate odd.
				candidate.value |= (BigInteger.One << (bits - 1)) | (BigInteger.One << (bits - 2)) | BigInteger.One;
				// Tries the next odd numbers 10 * bits times, then draws fresh random bits.
				for (int step = 0; step < 10 * bits; step++)
				{
					if (candidate.IsProbablePrime(certainty))
					{
						return candidate;
					}
					candidate.value += 2;
				}
			}
		}

		public static BigNumber FromInt32(int value)
		{
			return new BigNumber((long)value);
		}
	}
}

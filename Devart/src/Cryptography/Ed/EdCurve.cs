/*
 * Holds a twisted Edwards curve's field, its constant d and a square root of minus one, and
 * decodes compressed encodings into EdPoint values.
 */
using System;
using System.Numerics;

namespace Devart.Cryptography.Ed
{
	internal class EdCurve
	{
		private readonly EdField field;

		private readonly BigInteger d;

		private readonly BigInteger sqrtMinusOne;

		public EdCurve(EdField field, byte[] d, BigInteger sqrtMinusOne)
		{
			this.field = field;
			this.d = field.Decode(d);
			this.sqrtMinusOne = sqrtMinusOne;
		}

		public EdField GetField()
		{
			return field;
		}

		public BigInteger D => d;

		public EdPoint DecodePoint(byte[] encoded, bool precompute)
		{
			// The top bit of the encoding carries x's parity, and the lower bits are y.
			int signBit = field.GetBits() - 1;
			BigInteger y = field.Decode(encoded);
			bool negative = !(y >> signBit).IsZero;
			y &= (BigInteger.One << signBit) - 1;
			BigInteger ySquared = field.Reduce(y * y);
			// Solves the curve equation for x: x^2 = (y^2 - 1) / (d y^2 + 1).
			BigInteger xSquared = field.Reduce((ySquared - 1) * field.Invert(field.Reduce(d * ySquared + 1)));
			// Tries xSquared^((p + 3) / 8) as the root. If its square misses, multiplying by the
			// square root of minus one gives the other candidate, and if both miss the method
			// throws.
			BigInteger x = BigInteger.ModPow(xSquared, (field.Modulus + 3) / 8, field.Modulus);
			if (field.Reduce(x * x - xSquared) != 0)
			{
				x = field.Reduce(x * sqrtMinusOne);
			}
			if (field.Reduce(x * x - xSquared) != 0)
			{
				throw new ArgumentException("Not a point on the curve.");
			}
			// Negates x so that its parity matches the sign bit: odd when the bit is set, even
			// when it is clear.
			if (x.IsEven == negative)
			{
				x = field.Reduce(-x);
			}
			return new EdPoint(this, x, y);
		}
	}
}

/*
 * Point arithmetic on the curve. Add uses the unified affine formula with field inversions.
 * Multiply runs double-and-add over a little-endian scalar, MultiplyAndSubtract combines two
 * multiplications, and Encode compresses a point to y plus x's parity.
 */
using System.Numerics;

namespace Devart.Cryptography.Ed
{
	/// <summary>
	/// A point of the twisted Edwards curve -x^2 + y^2 = 1 + d x^2 y^2 in affine coordinates.
	/// </summary>
	internal class EdPoint
	{
		private readonly EdCurve curve;

		private readonly BigInteger x;

		private readonly BigInteger y;

		public EdPoint(EdCurve curve, BigInteger x, BigInteger y)
		{
			this.curve = curve;
			this.x = x;
			this.y = y;
		}

		public EdPoint Multiply(byte[] scalar)
		{
			BigInteger k = curve.GetField().Encoding.Decode(scalar);
			// (0, 1) is the neutral point, so a zero scalar returns it unchanged.
			EdPoint result = new EdPoint(curve, BigInteger.Zero, BigInteger.One);
			// Takes the scalar's bits from the lowest up: for k = 5 (101), P is added, 2P is
			// skipped and 4P is added, giving 5P.
			for (EdPoint addend = this; !k.IsZero; k >>= 1, addend = addend.Add(addend))
			{
				if (!k.IsEven)
				{
					result = result.Add(addend);
				}
			}
			return result;
		}

		public EdPoint MultiplyAndSubtract(EdPoint point, byte[] h, byte[] s)
		{
			EdPoint hA = point.Multiply(h);
			// Negating x negates a point, so the result is s·this − h·point.
			return Multiply(s).Add(new EdPoint(curve, curve.GetField().Reduce(-hA.x), hA.y));
		}

		public byte[] Encode()
		{
			EdField field = curve.GetField();
			BigInteger encoded = y | (x.IsEven ? BigInteger.Zero : BigInteger.One << (field.GetBits() - 1));
			// Puts y with x's parity in bit bits - 1 and writes it in bits / 8 bytes, the same
			// layout DecodePoint reads.
			return field.Encoding.Encode(encoded, field.GetBits() / 8);
		}

		private EdPoint Add(EdPoint other)
		{
			EdField field = curve.GetField();
			// t = d x1 x2 y1 y2 is shared by both coordinates. The same formula also doubles a
			// point, because Multiply calls Add(addend) with itself.
			BigInteger t = field.Reduce(curve.D * x * other.x * y * other.y);
			BigInteger x3 = (x * other.y + y * other.x) * field.Invert(field.Reduce(1 + t));
			BigInteger y3 = (y * other.y + x * other.x) * field.Invert(field.Reduce(1 - t));
			return new EdPoint(curve, field.Reduce(x3), field.Reduce(y3));
		}
	}
}

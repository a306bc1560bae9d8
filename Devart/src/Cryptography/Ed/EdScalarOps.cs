/*
 * Scalar arithmetic for the Ed code: each operation decodes its byte inputs to BigInteger through
 * the field, computes exactly, then reduces modulo Order and re-encodes at the field's width of
 * GetBits()/8 bytes.
 */
using System.Numerics;

namespace Devart.Cryptography.Ed
{
	/// <summary>
	/// Scalars modulo the group order l = 2^252 + 27742317777372353535851937790883648493, in the
	/// field's little-endian encoding.
	/// </summary>
	internal class EdScalarOps
	{
		private static readonly BigInteger Order = (BigInteger.One << 252) + BigInteger.Parse("27742317777372353535851937790883648493");

		private readonly EdField field;

		public EdScalarOps(EdField field)
		{
			this.field = field;
		}

		public byte[] Reduce(byte[] value)
		{
			return Encode(field.Decode(value));
		}

		public byte[] Multiply(byte[] x, byte[] y)
		{
			return Encode(field.Decode(x) * field.Decode(y));
		}

		public byte[] MultiplyAdd(byte[] x, byte[] y, byte[] z)
		{
			return Encode(field.Decode(x) * field.Decode(y) + field.Decode(z));
		}

		public byte[] Reduce(byte[] value, EdEncodingFormat format)
		{
			return Encode(field.Decode(value));
		}

		/// <summary>
		/// BigInteger.Remainder keeps the sign of its input, so results fall in 0..Order-1 only
		/// when the computed value is non-negative.
		/// </summary>
		private byte[] Encode(BigInteger value)
		{
			return field.Encoding.Encode(BigInteger.Remainder(value, Order), field.GetBits() / 8);
		}
	}
}

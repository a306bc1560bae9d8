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

		public byte[] a(byte[] value)
		{
			return Encode(field.a(value));
		}

		public byte[] a(byte[] x, byte[] y)
		{
			return Encode(field.a(x) * field.a(y));
		}

		public byte[] a(byte[] x, byte[] y, byte[] z)
		{
			return Encode(field.a(x) * field.a(y) + field.a(z));
		}

		public byte[] a(byte[] value, EdEncodingFormat format)
		{
			return Encode(field.a(value));
		}

		private byte[] Encode(BigInteger value)
		{
			return field.Encoding.Encode(BigInteger.Remainder(value, Order), field.a() / 8);
		}
	}
}

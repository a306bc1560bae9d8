/*
 * Bundles an Edwards curve with its hash algorithm name, scalar operations and base point. The
 * hash size is checked against the field size once at construction, and the parts are then only
 * read through getters. Equality and hashing compare the hash name, curve and base point, but not
 * the scalar operations.
 */
using System;
using System.Security.Cryptography;

namespace Devart.Cryptography.Ed
{
	internal class EdDsaCurve
	{
		private readonly EdCurve curve;

		private readonly string hashAlgorithmName;

		private readonly EdScalarOps scalarOps;

		private readonly EdPoint basePoint;

		public EdDsaCurve(EdCurve curve, string hashAlgorithmName, EdScalarOps scalarOps, EdPoint basePoint)
		{
			HashAlgorithm hashAlgorithm = HashAlgorithm.Create(hashAlgorithmName);
			// Field bits divided by 4 must equal the hash size in bytes, so the hash output is 2b
			// bits for a b-bit field: for 256 bits, 256/4 = 64, which matches SHA-512's 512/8 = 64
			// bytes.
			if (curve.GetField().GetBits() / 4 != hashAlgorithm.HashSize / 8)
			{
				throw new ArgumentException("Hash output is not 2b-bit");
			}
			this.curve = curve;
			this.hashAlgorithmName = hashAlgorithmName;
			this.scalarOps = scalarOps;
			this.basePoint = basePoint;
		}

		public EdCurve GetCurve()
		{
			return curve;
		}

		public string GetHashAlgorithmName()
		{
			return hashAlgorithmName;
		}

		public EdScalarOps GetScalarOps()
		{
			return scalarOps;
		}

		public EdPoint GetBasePoint()
		{
			return basePoint;
		}

		public override int GetHashCode()
		{
			return hashAlgorithmName.GetHashCode() ^ curve.GetHashCode() ^ basePoint.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			EdDsaCurve other = obj as EdDsaCurve;
			if (other == null)
			{
				return false;
			}
			return hashAlgorithmName.Equals(other.GetHashAlgorithmName()) && curve.Equals(other.GetCurve()) && basePoint.Equals(other.GetBasePoint());
		}
	}
}

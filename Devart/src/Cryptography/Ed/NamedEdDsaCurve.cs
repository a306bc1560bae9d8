/*
 * Adds a name to an EdDsaCurve; the name serves as the registry key and takes no part in the
 * inherited Equals or GetHashCode.
 */
using System.Security.Cryptography;

namespace Devart.Cryptography.Ed
{
	internal class NamedEdDsaCurve : EdDsaCurve
	{
		private readonly string name;

		public NamedEdDsaCurve(string name, EdCurve curve, string hashAlgorithmName, EdScalarOps scalarOps, EdPoint basePoint)
			: base(curve, hashAlgorithmName, scalarOps, basePoint)
		{
			this.name = name;
		}

		public string GetName()
		{
			return name;
		}
	}
}

/*
 * Static registry of named EdDSA curves keyed by lowercased name. The static constructor builds
 * the field, the curve and the Ed25519 parameters with SHA-512 and registers them, so they exist
 * before any lookup.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Devart.Cryptography.Ed
{
	internal class EdDsaCurves
	{
		public static readonly string Ed25519CurveName;

		private static readonly EdField field;

		private static readonly EdCurve curve;

		private static readonly NamedEdDsaCurve ed25519;

		private static readonly Dictionary<string, NamedEdDsaCurve> curves;

		static EdDsaCurves()
		{
			Ed25519CurveName = "Ed25519";
			field = new EdField(256, EdByteComparer.FromHex(""), new EdHashFunction());
			curve = new EdCurve(field, EdByteComparer.FromHex(""), field.Decode(EdByteComparer.FromHex("")));
			ed25519 = new NamedEdDsaCurve(Ed25519CurveName, curve, "SHA-512", new EdScalarOps(field), curve.DecodePoint(EdByteComparer.FromHex("5866666666666666666666666666666666666666666666666666666666666666"), true));
			curves = new Dictionary<string, NamedEdDsaCurve>();
			Register(ed25519);
		}

		public static void Register(NamedEdDsaCurve namedCurve)
		{
			// Dictionary.Add throws on a duplicate key, and keys are lowercased, so names that
			// differ only in case collide.
			curves.Add(namedCurve.GetName().ToLower(), namedCurve);
		}

		public static NamedEdDsaCurve GetCurve(string name)
		{
			// The name is lowercased before lookup, so "ED25519" finds the entry; an unregistered
			// name throws KeyNotFoundException.
			return curves[name.ToLower()];
		}
	}
}

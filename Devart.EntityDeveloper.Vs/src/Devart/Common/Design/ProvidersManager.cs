/*
 * Reports whether a provider invariant name starts with the ordinal prefix shown; a null name
 * yields false.
 */
using System;

namespace Devart.Common.Design
{
	static class ProvidersManager
	{
		public static bool IsDevartProvider(string invariantName)
		{
			return invariantName != null && invariantName.StartsWith("Devart.Data.", StringComparison.Ordinal);
		}
	}
}

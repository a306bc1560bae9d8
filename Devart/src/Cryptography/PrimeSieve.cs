/*
 * Sieve of Eratosthenes over 2..limit-1, kept as a sorted array that NextPrime binary-searches.
 */
using System.Collections.Generic;

namespace Devart.Cryptography
{
	internal class PrimeSieve
	{
		private readonly int[] primes;

		public PrimeSieve(int limit)
		{
			bool[] composite = new bool[limit];
			List<int> found = new List<int>();
			for (int n = 2; n < limit; n++)
			{
				if (!composite[n])
				{
					found.Add(n);
					// Starting at n*n, computed in a long to avoid int overflow, skips multiples
					// already marked by smaller primes.
					for (long m = (long)n * n; m < limit; m += n)
					{
						composite[m] = true;
					}
				}
			}
			primes = found.ToArray();
		}

		public int NextPrime(int prime)
		{
			// Finds the first prime above the argument, or 0 past the table: with limit 20,
			// NextPrime(7) gives 11 and NextPrime(19) gives 0.
			int index = System.Array.BinarySearch(primes, prime + 1);
			if (index < 0)
			{
				index = ~index;
			}
			return index < primes.Length ? primes[index] : 0;
		}

		public uint GetListLength()
		{
			return (uint)primes.Length + 1u;
		}
	}
}

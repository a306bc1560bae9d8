/*
 * Wraps HMACSHA1 or HMACSHA256 behind IMacProvider; the tag length follows from the hash.
 */
using System.Security.Cryptography;
using Devart.Cryptography;

namespace Devart.Security.Ssh
{
	// hmac-sha2-256 or hmac-sha1 over the sequence number and the plain packet.
	internal sealed class HmacProvider : IMacProvider
	{
		private readonly HMAC hmac;

		public HmacProvider(string name, byte[] key)
		{
			// Any name other than hmac-sha1 gets HMAC-SHA256, and KeyLength matches the output
			// size: 20 or 32 bytes.
			hmac = name == "hmac-sha1" ? (HMAC)new HMACSHA1(key) : new HMACSHA256(key);
		}

		public static int KeyLength(string name)
		{
			return name == "hmac-sha1" ? 20 : 32;
		}

		public byte[] ComputeMac(byte[] data)
		{
			return hmac.ComputeHash(data);
		}

		public int GetMacLength()
		{
			return hmac.HashSize / 8;
		}
	}
}

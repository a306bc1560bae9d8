/*
 * Builds and strips PKCS#1 v1.5 blocks: Pad lays out 00 01 FF…FF 00 message in exactly length
 * bytes, and Unpad checks the given type byte, a run of FF bytes and the zero separator before
 * returning what follows.
 */
using System;

namespace Devart.Cryptography.PKI
{
	internal static class Pkcs1Padding
	{
		public static BigNumber Pad(BigNumber message, int length)
		{
			byte[] data = message.ToByteArrayUnsigned();
			// Eleven bytes of overhead must fit; with length 16 and a 5-byte message, FF fills
			// indices 2 to 9, index 10 stays zero and the data takes 11 to 15.
			if (data.Length > length - 11)
			{
				throw new ArgumentException("Message too long.");
			}
			byte[] block = new byte[length];
			block[1] = 1;
			for (int i = 2; i < length - data.Length - 1; i++)
			{
				block[i] = 0xFF;
			}
			Buffer.BlockCopy(data, 0, block, length - data.Length, data.Length);
			return new BigNumber(block);
		}

		public static BigNumber Unpad(BigNumber padded, int blockType)
		{
			byte[] block = padded.ToByteArrayUnsigned();
			if (block.Length == 0 || block[0] != blockType)
			{
				throw new SignatureVerificationException("Bad padding block type.");
			}
			int i = 1;
			while (i < block.Length && block[i] == 0xFF)
			{
				i++;
			}
			// i of at least 9 means at least eight FF bytes sat between the type byte and the
			// zero.
			if (i >= block.Length || block[i] != 0 || i < 9)
			{
				throw new SignatureVerificationException("Bad padding.");
			}
			byte[] data = new byte[block.Length - i - 1];
			Buffer.BlockCopy(block, i + 1, data, 0, data.Length);
			return new BigNumber(data);
		}
	}
}

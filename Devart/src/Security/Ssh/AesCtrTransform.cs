/*
 * Encrypts and decrypts alike by XORing data with the key stream byte by byte; unused key-stream
 * bytes carry over to the next call, so input lengths need not be multiples of 16.
 */
using System;
using System.Security.Cryptography;

namespace Devart.Security.Ssh
{
	// aes128-ctr / aes256-ctr: the key stream is AES over a big-endian counter starting at the IV.
	internal sealed class AesCtrTransform : ICryptoTransform
	{
		private readonly ICryptoTransform aes;

		private readonly byte[] counter;

		private readonly byte[] keyStream = new byte[16];

		/// <summary>
		/// Starts at 16 so that the very first byte generates the first key-stream block.
		/// </summary>
		private int used = 16;

		public AesCtrTransform(byte[] key, byte[] iv)
		{
			using (Aes algorithm = Aes.Create())
			{
				algorithm.Mode = CipherMode.ECB;
				algorithm.Padding = PaddingMode.None;
				// ECB with no padding turns one 16-byte counter into one key-stream block; ECB
				// ignores the zero IV.
				aes = algorithm.CreateEncryptor(key, new byte[16]);
			}
			// Cloned because the counter is incremented in place.
			counter = (byte[])iv.Clone();
		}

		public int InputBlockSize
		{
			get { return 16; }
		}

		public int OutputBlockSize
		{
			get { return 16; }
		}

		public bool CanTransformMultipleBlocks
		{
			get { return true; }
		}

		public bool CanReuseTransform
		{
			get { return false; }
		}

		public int TransformBlock(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
		{
			for (int i = 0; i < count; i++)
			{
				if (used == 16)
				{
					aes.TransformBlock(counter, 0, 16, keyStream, 0);
					// The carry ripples from the last byte, so a counter ending 00 FF ends 01 00
					// afterwards.
					for (int j = 15; j >= 0 && ++counter[j] == 0; j--)
					{
					}
					used = 0;
				}
				output[outputOffset + i] = (byte)(input[inputOffset + i] ^ keyStream[used++]);
			}
			return count;
		}

		public byte[] TransformFinalBlock(byte[] input, int inputOffset, int count)
		{
			byte[] output = new byte[count];
			TransformBlock(input, inputOffset, count, output, 0);
			return output;
		}

		public void Dispose()
		{
			aes.Dispose();
		}
	}
}

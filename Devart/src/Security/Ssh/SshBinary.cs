/*
 * Encodes and decodes big-endian 32-bit integers in byte arrays and streams, reads an exact byte
 * count from a stream, supplies the SSH version strings and does a linear string lookup.
 */
using System.IO;

namespace Devart.Security.Ssh
{
	internal class SshBinary
	{
		public static string GetVersionString(SshProtocol protocol)
		{
			if (protocol == SshProtocol.v1)
			{
				return "SSH-1.5-Devart-1.0";
			}
			return "SSH-2.0-Devart-1.0";
		}

		public static void WriteInt32(byte[] buffer, int offset, int value)
		{
			// Writes the most significant byte first, so 0x01020304 becomes 01 02 03 04. The uint
			// cast makes the shift logical, so a negative value's top byte is written intact.
			uint num = (uint)(value & -16777216);
			num >>= 24;
			buffer[offset] = (byte)num;
			num = (uint)(value & 0xFF0000);
			num >>= 16;
			buffer[offset + 1] = (byte)num;
			num = (uint)(value & 0xFF00);
			num >>= 8;
			buffer[offset + 2] = (byte)num;
			num = (uint)(value & 0xFF);
			buffer[offset + 3] = (byte)num;
		}

		public static void WriteInt32ToStream(Stream stream, int value)
		{
			byte[] buffer = new byte[4];
			WriteInt32(buffer, 0, value);
			stream.Write(buffer, 0, buffer.Length);
		}

		public static int ParseInt32(byte[] buffer, int offset)
		{
			// Reads the most significant byte first; FF FF FF FF gives −1 because the result is a
			// signed int.
			return ((buffer[offset] << 8 | buffer[offset + 1]) << 8 | buffer[offset + 2]) << 8 | buffer[offset + 3];
		}

		public static int ReadInt32(Stream stream)
		{
			byte[] buffer = new byte[4];
			ReadExactly(stream, buffer, 0, buffer.Length);
			return ParseInt32(buffer, 0);
		}

		/// <summary>
		/// Stream.Read may return fewer bytes than asked, so the loop keeps reading until count is
		/// met. A read of zero or fewer bytes while bytes remain throws EndOfStreamException. With
		/// count 0, a single Read call is still made.
		/// </summary>
		public static void ReadExactly(Stream stream, byte[] buffer, int offset, int count)
		{
			do
			{
				int read = stream.Read(buffer, offset, count);
				if (read <= 0 && count > 0)
				{
					throw new EndOfStreamException();
				}
				count -= read;
				offset += read;
			}
			while (count > 0);
		}

		public static bool ContainsString(string[] values, string value)
		{
			foreach (string text in values)
			{
				if (text == value)
				{
					return true;
				}
			}
			return false;
		}
	}
}

/*
 * Represents one SSH binary packet: the length field, a padding-length byte, the payload, random
 * padding and an optional MAC. length counts the padding-length byte, payload and padding, but not
 * itself. Outgoing packets are built by CreateWithPadding, get a MAC over the sequence number and
 * plaintext from ComputeMac, and are then encrypted and sent by WriteEncrypted, so ComputeMac must
 * run first for the MAC to be appended. Incoming packets are read by ParsePlain or, when
 * encrypted, by ParseEncrypted, which also checks the MAC.
 */
using Devart.Common;
using Devart.Cryptography;
using System;
using System.Security.Cryptography;

namespace Devart.Security.Ssh
{
	internal class SshPacket
	{
		private int length;

		private byte[] payload;

		private byte[] padding;

		private byte[] mac;

		internal const int MaxPacketSize = 524288;

		public const int DefaultChunkSize = 32768;

		public byte[] GetPayload()
		{
			return payload;
		}

		public void ComputeMac(IMacProvider macProvider, int sequenceNumber)
		{
			// 8 + length bytes: 4 for the sequence number and 4 + length for the packet without
			// its MAC.
			byte[] buffer = new byte[8 + length];
			SshBinary.WriteInt32(buffer, 0, sequenceNumber);
			WriteTo(buffer, 4, includeMac: false);
			mac = macProvider.ComputeMac(buffer);
		}

		public void WriteEncrypted(ISshStream stream, ICryptoTransform encryptor)
		{
			int dataLength = 4 + length;
			byte[] buffer = new byte[dataLength + ((mac != null) ? mac.Length : 0)];
			WriteTo(buffer, 0, includeMac: false);
			if (encryptor != null)
			{
				// Only the packet bytes are encrypted in place; the MAC, computed earlier over the
				// plaintext, is appended unencrypted after them.
				encryptor.TransformBlock(buffer, 0, dataLength, buffer, 0);
			}
			if (mac != null)
			{
				Buffer.BlockCopy(mac, 0, buffer, dataLength, mac.Length);
			}
			stream.Write(buffer, 0, buffer.Length);
			stream.Flush();
		}

		public void WriteTo(byte[] buffer, int offset, bool includeMac)
		{
			SshBinary.WriteInt32(buffer, offset, length);
			buffer[offset + 4] = (byte)padding.Length;
			Buffer.BlockCopy(payload, 0, buffer, offset + 5, payload.Length);
			Buffer.BlockCopy(padding, 0, buffer, offset + 5 + payload.Length, padding.Length);
			if (includeMac && mac != null)
			{
				Buffer.BlockCopy(mac, 0, buffer, offset + 5 + payload.Length + padding.Length, mac.Length);
			}
		}

		public static SshPacket CreateWithPadding(byte[] data, int offset, int count, int blockSize, Random random)
		{
			SshPacket packet = new SshPacket();
			// Padding starts at 11 − count mod blockSize and grows by blockSize until it is at
			// least 4. Count 20 with block 16 gives 7. Count 30 with block 16 gives −3, then 13.
			int paddingLength = 11 - count % blockSize;
			while (paddingLength < 4)
			{
				paddingLength += blockSize;
			}
			packet.padding = new byte[paddingLength];
			random.NextBytes(packet.padding);
			// When the whole array is the payload it is kept without copying, so later changes to
			// the caller's array change the packet.
			if (offset == 0 && count == data.Length)
			{
				packet.payload = data;
			}
			else
			{
				packet.payload = new byte[count];
				Buffer.BlockCopy(data, offset, packet.payload, 0, count);
			}
			packet.length = 1 + count + packet.padding.Length;
			return packet;
		}

		public static SshPacket ParsePlain(byte[] data, int offset, int packetLength)
		{
			SshPacket packet = new SshPacket();
			packet.length = packetLength;
			// The length must lie in 1..524287, below MaxPacketSize.
			if (packet.length <= 0 || packet.length >= MaxPacketSize)
			{
				throw new SshException(string.Format("packet size {0} is invalid", packet.length));
			}
			// data[offset] is the padding-length byte and the payload follows it; the padding
			// itself is not stored.
			byte paddingLength = data[offset++];
			if (paddingLength < 4)
			{
				throw new SshException(string.Format("padding length {0} is invalid", paddingLength));
			}
			// The payload is length − 1 − paddingLength bytes: length 28 with padding 7 gives 20.
			packet.payload = new byte[packet.length - 1 - paddingLength];
			Buffer.BlockCopy(data, offset, packet.payload, 0, packet.payload.Length);
			return packet;
		}

		public static SshPacket ParseEncrypted(byte[] firstBlock, byte[] data, int offset, ICryptoTransform decryptor, int sequenceNumber, IMacProvider macProvider)
		{
			SshPacket packet = new SshPacket();
			// firstBlock must already be decrypted, because the length is read from its first four
			// bytes.
			packet.length = SshBinary.ParseInt32(firstBlock, 0);
			if (packet.length <= 0 || packet.length >= MaxPacketSize)
			{
				throw new SshException(string.Format("packet size {0} is invalid", packet.length));
			}
			PacketBuffer buffer = new PacketBuffer();
			// The buffer rebuilds the sequence number followed by the plaintext packet, which is
			// the input the MAC is computed over.
			buffer.WriteUInt32(sequenceNumber);
			buffer.WriteBytes(firstBlock);
			// The first block holds OutputBlockSize − 4 bytes after the length field, so only the
			// rest is decrypted from data. For block size 16 and length 28, 12 bytes come from the
			// first block and 16 are decrypted. offset then moves past them to where the MAC
			// starts.
			if (packet.length > decryptor.OutputBlockSize - 4)
			{
				byte[] rest = new byte[packet.length - (decryptor.OutputBlockSize - 4)];
				decryptor.TransformBlock(data, offset, rest.Length, rest, 0);
				offset += rest.Length;
				buffer.WriteBytes(rest);
			}
			byte[] plain = buffer.GetBytes();
			// Byte 8 is the padding length, because the 4-byte sequence number and the 4-byte
			// packet length come before it.
			int paddingLength = plain[8];
			if (paddingLength < 4)
			{
				throw new SshException("padding length is invalid");
			}
			byte[] payload = new byte[plain.Length - 9 - paddingLength];
			Buffer.BlockCopy(plain, 9, payload, 0, payload.Length);
			packet.payload = payload;
			if (macProvider != null)
			{
				packet.mac = macProvider.ComputeMac(plain);
				// The MAC computed here is compared with the MAC bytes received at offset; any
				// difference throws.
				if (BinaryHelper.Compare(packet.mac, 0, data, offset, macProvider.GetMacLength()) != 0)
				{
					throw new SshException("MAC Error");
				}
			}
			return packet;
		}
	}
}

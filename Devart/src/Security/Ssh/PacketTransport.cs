/*
 * Runs under a lock on the instance, so Receive, SetInboundKeys and Closed, along with the handler
 * calls they make, are serialized. Bytes wait in buffer between start and end until a whole packet
 * is there. Packets are numbered from 0, plain and encrypted alike, for the MAC check. Closed
 * calls Finish only if no error set done first; SetHandler must come before any Receive.
 */
using System;
using System.Security.Cryptography;
using Devart.Cryptography;

namespace Devart.Security.Ssh
{
	// Cuts the received bytes into packets, decrypting and checking them once keys are active,
	// and hands each to the handler. After NEWKEYS it holds the rest until the new keys are set.
	internal class PacketTransport : ITransportLayer
	{
		private IPacketHandler handler;

		private ICryptoTransform decryptor;

		private IMacProvider macProvider;

		private byte[] buffer = new byte[SshPacket.DefaultChunkSize];

		private int start;

		private int end;

		/// <summary>
		/// The decrypted first block of a packet whose remainder has not fully arrived; kept
		/// because decrypting again would advance a stateful cipher such as AesCtrTransform.
		/// </summary>
		private byte[] firstBlock;

		private int sequence;

		private bool waitingForKeys;

		/// <summary>
		/// Set while Cut runs, so SetInboundKeys called from the handler on the same thread, where
		/// the lock is reentrant, does not start a nested Cut.
		/// </summary>
		private bool cutting;

		private bool done;

		/// <summary>
		/// MAC bytes after each encrypted packet; it must hold the new size before packets under
		/// the new keys are cut.
		/// </summary>
		internal int MacLength;

		public PacketTransport(ErrorReporter owner)
		{
		}

		public void SetHandler(IPacketHandler packetHandler)
		{
			handler = packetHandler;
		}

		public IPacketHandler GetHandler()
		{
			return handler;
		}

		public void SetInboundKeys(ICryptoTransform transform, IMacProvider mac)
		{
			lock (this)
			{
				decryptor = transform;
				macProvider = mac;
				waitingForKeys = false;
				if (!cutting)
				{
					Cut();
				}
			}
		}

		public void Receive(byte[] data, int offset, int count)
		{
			lock (this)
			{
				if (end + count > buffer.Length)
				{
					// Compacts into a new array at least as large: with length 100, start 60, end
					// 90 and 30 new bytes, the new buffer holds 100 bytes and end is 30, then 60
					// after the copy.
					byte[] grown = new byte[Math.Max(buffer.Length, end - start + count)];
					Buffer.BlockCopy(buffer, start, grown, 0, end - start);
					end -= start;
					start = 0;
					buffer = grown;
				}
				Buffer.BlockCopy(data, offset, buffer, end, count);
				end += count;
				Cut();
			}
		}

		public void Closed()
		{
			lock (this)
			{
				if (!done)
				{
					done = true;
					handler.Finish();
				}
			}
		}

		private void Cut()
		{
			cutting = true;
			try
			{
				while (!done && !waitingForKeys)
				{
					SshPacket packet;
					if (decryptor == null)
					{
						if (end - start < 4)
						{
							break;
						}
						int length = SshBinary.ParseInt32(buffer, start);
						// A length outside 1 to MaxPacketSize-1 is not waited for; it goes
						// straight to the parser.
						if (length > 0 && length < SshPacket.MaxPacketSize && end - start < 4 + length)
						{
							break;
						}
						packet = SshPacket.ParsePlain(buffer, start + 4, length);
						start += 4 + length;
					}
					else
					{
						int blockSize = decryptor.OutputBlockSize;
						if (firstBlock == null)
						{
							if (end - start < blockSize)
							{
								break;
							}
							firstBlock = new byte[blockSize];
							decryptor.TransformBlock(buffer, start, blockSize, firstBlock, 0);
							start += blockSize;
						}
						int length = SshBinary.ParseInt32(firstBlock, 0);
						// Bytes still needed after the first block: with a 16-byte block, length
						// 60 and a 32-byte MAC, 60 - 12 + 32 = 80.
						int rest = Math.Max(0, length - (blockSize - 4)) + MacLength;
						if (length > 0 && length < SshPacket.MaxPacketSize && end - start < rest)
						{
							break;
						}
						packet = SshPacket.ParseEncrypted(firstBlock, buffer, start, decryptor, sequence, macProvider);
						start += rest;
						firstBlock = null;
					}
					sequence++;
					ICryptoTransform current = decryptor;
					handler.HandlePacket(packet);
					byte[] payload = packet.GetPayload();
					// Unless handling NEWKEYS already replaced the decryptor, cutting pauses so
					// the following bytes wait for SetInboundKeys.
					if (payload.Length > 0 && payload[0] == (byte)PacketTypeSsh2.NEWKEYS && decryptor == current)
					{
						waitingForKeys = true;
					}
				}
			}
			catch (Exception ex)
			{
				done = true;
				handler.ReportError(ex, ex.Message);
			}
			finally
			{
				cutting = false;
			}
		}
	}
}

/*
 * Hands packets from the transport thread to a waiting reader: HandlePacket queues them,
 * ReportError and Finish record why input ended, and each pulses the monitor on the queue. After
 * WaitForPacket returns, HasPacket tells a queued packet apart from an ended stream, and
 * GetErrorKind gives the reason; TakePacket on an empty queue throws.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Devart.Security.Ssh
{
	// Collects the packets of the login for the thread that waits for them.
	internal class PacketReadResult : IPacketHandler
	{
		private readonly Queue<SshPacket> packets = new Queue<SshPacket>();

		private TransportErrorKind kind;

		private string message;

		public void HandlePacket(SshPacket packet)
		{
			lock (packets)
			{
				packets.Enqueue(packet);
				Monitor.PulseAll(packets);
			}
		}

		public void ReportError(Exception exception, string strMessage)
		{
			lock (packets)
			{
				kind = TransportErrorKind.Error;
				message = strMessage;
				Monitor.PulseAll(packets);
			}
		}

		public void Finish()
		{
			lock (packets)
			{
				// An earlier error is kept; Finish only marks a clean close.
				if (kind == TransportErrorKind.None)
				{
					kind = TransportErrorKind.Closed;
				}
				Monitor.PulseAll(packets);
			}
		}

		public bool HasPacket()
		{
			lock (packets)
			{
				return packets.Count > 0;
			}
		}

		public void WaitForPacket()
		{
			lock (packets)
			{
				// Once an error or close is recorded, this never blocks again, while packets
				// queued before it stay available.
				while (packets.Count == 0 && kind == TransportErrorKind.None)
				{
					Monitor.Wait(packets);
				}
			}
		}

		public TransportErrorKind GetErrorKind()
		{
			return kind;
		}

		public string GetErrorMessage()
		{
			return message;
		}

		public SshPacket TakePacket()
		{
			lock (packets)
			{
				return packets.Dequeue();
			}
		}
	}
}

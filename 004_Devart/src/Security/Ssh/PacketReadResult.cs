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
				kind = TransportErrorKind.c;
				message = strMessage;
				Monitor.PulseAll(packets);
			}
		}

		public void Finish()
		{
			lock (packets)
			{
				if (kind == TransportErrorKind.a)
				{
					kind = TransportErrorKind.b;
				}
				Monitor.PulseAll(packets);
			}
		}

		public bool b()
		{
			lock (packets)
			{
				return packets.Count > 0;
			}
		}

		public void i()
		{
			lock (packets)
			{
				while (packets.Count == 0 && kind == TransportErrorKind.a)
				{
					Monitor.Wait(packets);
				}
			}
		}

		public TransportErrorKind g()
		{
			return kind;
		}

		public string h()
		{
			return message;
		}

		public SshPacket c()
		{
			lock (packets)
			{
				return packets.Dequeue();
			}
		}
	}
}

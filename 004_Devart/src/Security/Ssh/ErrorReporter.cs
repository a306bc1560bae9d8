using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Devart.Security.Ssh
{
	// State of one connection shared by the authenticator, its key exchanges and its channels.
	internal abstract class ErrorReporter
	{
		internal class it
		{
			private readonly ISshChannel channel;

			public it(ISshChannel channel)
			{
				this.channel = channel;
			}

			public ISshChannel b()
			{
				return channel;
			}
		}

		internal ISshStream bwg;

		internal ISshChannelAcceptor bwh;

		internal byte[] bwi;

		internal ICryptoTransform bwj;

		internal SshHostContext bwk;

		internal readonly object bwl = new object();

		internal bool bwm;

		internal AuthResult bwo;

		private readonly Dictionary<int, it> channels = new Dictionary<int, it>();

		private int nextChannel;

		protected ErrorReporter(SshHostContext host, ISshChannelAcceptor acceptor)
		{
			bwk = host;
			bwh = acceptor;
		}

		internal abstract ITransportLayer Transport { get; }

		public abstract IAuthCredentials Credentials { get; }

		public abstract bool IsKeyExchanging { get; }

		internal abstract AuthResult Authenticate(ISshStream stream);

		public abstract ISshChannel OpenDirectTcpipChannel(ISshDataWriter writer, string remoteHost, int remotePort, string originHost, int originPort);

		public abstract void RequestPortForward(string address, int port);

		public abstract void CancelPortForward(string address, int port);

		public abstract void Disconnect(string reason);

		public abstract void Close();

		public abstract void SendIgnore(string data);

		internal it a(int channelId)
		{
			lock (bwl)
			{
				it entry;
				channels.TryGetValue(channelId, out entry);
				return entry;
			}
		}

		internal int RegisterChannel(ISshChannel channel)
		{
			lock (bwl)
			{
				channels.Add(nextChannel, new it(channel));
				return nextChannel++;
			}
		}

		internal void RemoveChannel(int channelId)
		{
			lock (bwl)
			{
				channels.Remove(channelId);
			}
		}

		// A transport failure ends the connection.
		internal void a(Exception exception, string message)
		{
			if (!bwm)
			{
				bwm = true;
				bwg?.i();
			}
		}

		public ISshChannelAcceptor n()
		{
			return bwh;
		}

		// After a re-key, sends what the channels held back meanwhile.
		internal void u()
		{
			lock (bwl)
			{
				foreach (it entry in new List<it>(channels.Values))
				{
					((SshChannel)entry.b()).Flush();
				}
			}
		}
	}
}

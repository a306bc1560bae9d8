/*
 * Abstract base for a connection: subclasses supply the transport, credentials, authentication and
 * channel operations, while this class keeps the shared fields and a table of channels keyed by
 * ids it hands out. syncRoot guards that table, and FlushChannels walks it under the same lock.
 * HandleTransportError marks the connection closed and closes the stream only once.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Devart.Security.Ssh
{
	// State of one connection shared by the authenticator, its key exchanges and its channels.
	internal abstract class ErrorReporter
	{
		internal class ChannelEntry
		{
			private readonly ISshChannel channel;

			public ChannelEntry(ISshChannel channel)
			{
				this.channel = channel;
			}

			public ISshChannel GetChannel()
			{
				return channel;
			}
		}

		internal ISshStream stream;

		internal ISshChannelAcceptor channelAcceptor;

		internal byte[] sessionId;

		internal ICryptoTransform outboundCipher;

		internal SshHostContext hostContext;

		/// <summary>
		/// Guards channels and nextChannel.
		/// </summary>
		internal readonly object syncRoot = new object();

		internal bool closed;

		internal AuthResult authResult;

		private readonly Dictionary<int, ChannelEntry> channels = new Dictionary<int, ChannelEntry>();

		/// <summary>
		/// Only grows, so an id freed by RemoveChannel is never handed out again.
		/// </summary>
		private int nextChannel;

		protected ErrorReporter(SshHostContext host, ISshChannelAcceptor acceptor)
		{
			hostContext = host;
			channelAcceptor = acceptor;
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

		internal ChannelEntry GetChannelEntry(int channelId)
		{
			lock (syncRoot)
			{
				ChannelEntry entry;
				// An unknown id gives null rather than an exception.
				channels.TryGetValue(channelId, out entry);
				return entry;
			}
		}

		internal int RegisterChannel(ISshChannel channel)
		{
			lock (syncRoot)
			{
				// Ids count up from 0: the first channel gets 0, the next 1.
				channels.Add(nextChannel, new ChannelEntry(channel));
				return nextChannel++;
			}
		}

		internal void RemoveChannel(int channelId)
		{
			lock (syncRoot)
			{
				channels.Remove(channelId);
			}
		}

		// A transport failure ends the connection.
		internal void HandleTransportError(Exception exception, string message)
		{
			// The flag turns a second error into a no-op; stream may still be null, hence the
			// null-conditional call.
			if (!closed)
			{
				closed = true;
				stream?.Close();
			}
		}

		public ISshChannelAcceptor GetAcceptor()
		{
			return channelAcceptor;
		}

		// After a re-key, sends what the channels held back meanwhile.
		internal void FlushChannels()
		{
			lock (syncRoot)
			{
				// Iterates a copy, so a Flush that removes its own channel through RemoveChannel,
				// where the lock is reentrant, does not break the enumeration; every registered
				// channel must be an SshChannel or the cast throws.
				foreach (ChannelEntry entry in new List<ChannelEntry>(channels.Values))
				{
					((SshChannel)entry.GetChannel()).Flush();
				}
			}
		}
	}
}

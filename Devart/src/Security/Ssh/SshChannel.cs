using System;
using System.Collections.Generic;

namespace Devart.Security.Ssh
{
	// One TCP/IP channel: direct-tcpip opened by the caller, or forwarded-tcpip offered by the
	// server. Data waits for the peer's window, for the confirmation and for a re-key to end.
	internal class SshChannel : ISshChannel
	{
		private readonly ErrorReporter owner;

		private readonly ISshDataWriter writer;

		private readonly int localId;

		private int remoteId;

		private int remoteWindow;

		private int remoteMaxPacket;

		private int consumed;

		private bool open;

		private readonly Queue<byte[]> pending = new Queue<byte[]>();

		private int pendingOffset;

		private bool eofRequested;

		private bool eofSent;

		private bool closeRequested;

		private bool closeSent;

		private bool closeReceived;

		public SshChannel(ErrorReporter owner, ISshDataWriter writer, ChannelKind kind)
		{
			this.owner = owner;
			this.writer = writer;
			localId = owner.RegisterChannel(this);
		}

		public SshChannel(ErrorReporter owner, ISshDataWriter writer, ChannelKind kind, int remoteId, int remoteWindow, int remoteMaxPacket)
			: this(owner, writer, kind)
		{
			this.remoteId = remoteId;
			this.remoteWindow = remoteWindow;
			this.remoteMaxPacket = remoteMaxPacket;
			open = true;
		}

		public int GetLocalId()
		{
			return localId;
		}

		public ISshDataWriter GetWriter()
		{
			return writer;
		}

		public void Write(byte[] data, int offset, int count)
		{
			byte[] copy = new byte[count];
			Buffer.BlockCopy(data, offset, copy, 0, count);
			lock (owner.syncRoot)
			{
				if (eofRequested || closeRequested)
				{
					throw new SshException("channel is closed");
				}
				pending.Enqueue(copy);
				Flush();
			}
		}

		public void SendEof()
		{
			lock (owner.syncRoot)
			{
				eofRequested = true;
				Flush();
			}
		}

		public void Close()
		{
			lock (owner.syncRoot)
			{
				closeRequested = true;
				Flush();
			}
		}

		internal void HandleMessage(ISshDataWriter dataWriter, PacketTypeSsh2 type, int length, PacketReader reader)
		{
			switch (type)
			{
				case PacketTypeSsh2.CHANNEL_OPEN_CONFIRMATION:
					remoteId = reader.ReadUInt32();
					remoteWindow = reader.ReadUInt32();
					remoteMaxPacket = reader.ReadUInt32();
					open = true;
					break;
				case PacketTypeSsh2.CHANNEL_OPEN_FAILURE:
					reader.ReadUInt32();
					owner.RemoveChannel(localId);
					dataWriter.OnClose(System.Text.Encoding.UTF8.GetString(reader.ReadString()));
					return;
				case PacketTypeSsh2.CHANNEL_WINDOW_ADJUST:
					remoteWindow += reader.ReadUInt32();
					break;
				case PacketTypeSsh2.CHANNEL_DATA:
				case PacketTypeSsh2.CHANNEL_EXTENDED_DATA:
					if (type == PacketTypeSsh2.CHANNEL_EXTENDED_DATA)
					{
						reader.ReadUInt32();
					}
					byte[] data = reader.ReadString();
					consumed += data.Length;
					dataWriter.OnData(data, 0, data.Length);
					break;
				case PacketTypeSsh2.CHANNEL_EOF:
					dataWriter.OnEof();
					break;
				case PacketTypeSsh2.CHANNEL_CLOSE:
					closeReceived = true;
					closeRequested = true;
					pending.Clear();
					if (closeSent)
					{
						Finish();
						return;
					}
					break;
				case PacketTypeSsh2.CHANNEL_REQUEST:
					reader.ReadString();
					if (reader.ReadBoolean())
					{
						PacketBuffer reply = new PacketBuffer();
						reply.WriteType(PacketTypeSsh2.CHANNEL_FAILURE);
						reply.WriteUInt32(remoteId);
						Send(reply);
					}
					break;
			}
			Flush();
		}

		// Sends what the window allows unless the channel is not open yet or a re-key runs; then
		// EOF and close once the data is out, and a window adjust when half the window is used.
		internal void Flush()
		{
			lock (owner.syncRoot)
			{
				if (!open || closeSent || owner.IsKeyExchanging)
				{
					return;
				}
				while (pending.Count > 0 && remoteWindow > 0)
				{
					byte[] head = pending.Peek();
					int count = Math.Min(Math.Min(head.Length - pendingOffset, remoteWindow), remoteMaxPacket);
					PacketBuffer message = new PacketBuffer();
					message.WriteType(PacketTypeSsh2.CHANNEL_DATA);
					message.WriteUInt32(remoteId);
					message.WriteUInt32(count);
					message.WriteBytes(count == head.Length && pendingOffset == 0 ? head : Slice(head, pendingOffset, count));
					Send(message);
					remoteWindow -= count;
					pendingOffset += count;
					if (pendingOffset == head.Length)
					{
						pending.Dequeue();
						pendingOffset = 0;
					}
				}
				if (consumed >= owner.hostContext.GetWindowSize() / 2 && !closeRequested)
				{
					PacketBuffer adjust = new PacketBuffer();
					adjust.WriteType(PacketTypeSsh2.CHANNEL_WINDOW_ADJUST);
					adjust.WriteUInt32(remoteId);
					adjust.WriteUInt32(consumed);
					Send(adjust);
					consumed = 0;
				}
				if (pending.Count > 0)
				{
					return;
				}
				if (eofRequested && !eofSent && !closeReceived)
				{
					eofSent = true;
					Send(Message(PacketTypeSsh2.CHANNEL_EOF));
				}
				if (closeRequested)
				{
					closeSent = true;
					Send(Message(PacketTypeSsh2.CHANNEL_CLOSE));
					if (closeReceived)
					{
						Finish();
					}
				}
			}
		}

		private void Finish()
		{
			owner.RemoveChannel(localId);
			writer.OnClose(null);
		}

		private PacketBuffer Message(PacketTypeSsh2 type)
		{
			PacketBuffer message = new PacketBuffer();
			message.WriteType(type);
			message.WriteUInt32(remoteId);
			return message;
		}

		private void Send(PacketBuffer message)
		{
			((SshUserAuthenticator)owner).SendPayload(message.GetBytes());
		}

		private static byte[] Slice(byte[] data, int offset, int count)
		{
			byte[] slice = new byte[count];
			Buffer.BlockCopy(data, offset, slice, 0, count);
			return slice;
		}
	}
}

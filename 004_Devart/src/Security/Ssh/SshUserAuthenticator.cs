using System;
using System.Security.Cryptography;
using System.Text;
using Devart.Common;
using Devart.Cryptography;
using Devart.Security.Ssh;

namespace Devart.Security.Ssh
{
	/// <summary>
	/// Client side of one SSH-2 connection. It runs the first key exchange and authenticates the
	/// user, then frames outgoing packets and routes incoming ones to key exchange, channels or the
	/// host callbacks.
	/// </summary>
	internal sealed class SshUserAuthenticator : ErrorReporter
	{
		private int outboundSequence;
		private IMacProvider outboundMac;
		private SshAuthCredentials credentials;
		private PacketTransport transport;
		private bool awaitingGlobalReply;
		private KeyExchange keyExchange;

		public SshUserAuthenticator(SshHostContext host, ISshChannelAcceptor acceptor, string userName, string password) : base(host, acceptor)
		{
			this.credentials = new SshAuthCredentials();
			((IAuthCredentials)this.credentials).a = userName;
			((IAuthCredentials)this.credentials).b = password;
			((IAuthCredentials)this.credentials).g = host.v();
			this.credentials.h = host.w();
			// During authentication, ReceivePacket reads through PacketReadResult. The handler is
			// replaced by SshSessionRouter once the server accepts the user.
			this.transport = new PacketTransport((ErrorReporter)null);
			this.transport.a((IPacketHandler)new PacketReadResult());
		}
		internal override ITransportLayer Transport
		{
			get
			{
				return this.transport;
			}
		}
		public override IAuthCredentials Credentials
		{
			get
			{
				return this.credentials;
			}
		}
		public override bool IsKeyExchanging
		{
			get
			{
				return this.keyExchange != null;
			}
		}
		internal override AuthResult Authenticate(ISshStream stream)
		{
			this.bwg = stream;
			// The first exchange has no session id yet. If it fails, the stream is closed and
			// failure is returned before any request is sent.
			KeyExchange initialExchange = new KeyExchange(this, null);
			if (!initialExchange.l())
			{
				this.bwg.i();
				return AuthResult.b;
			}
			// The server must accept ssh-userauth before any USERAUTH_REQUEST may be sent.
			this.RequestService("ssh-userauth");
			this.bwo = this.SendAuthRequest();
			return this.bwo;
		}
		private void RequestService(string serviceName)
		{
			PacketBuffer request = new PacketBuffer();
			request.a(PacketTypeSsh2.SERVICE_REQUEST);
			request.a(serviceName);
			this.SendPayload(request.b());
			PacketReader reader = new PacketReader(this.ReceivePacket().GetPayload());
			PacketTypeSsh2 type = reader.e();
			if (type != PacketTypeSsh2.SERVICE_ACCEPT)
			{
				throw new SshException("service establishment failed " + type);
			}
			string acceptedName = BinaryHelper.GetString(reader.m());
			// The accept must name the same service, or the two sides are out of step.
			if (serviceName != acceptedName)
			{
				throw new SshException("protocol error");
			}
		}
		private AuthResult SendAuthRequest()
		{
			string serviceName = "ssh-connection";
			PacketBuffer request = new PacketBuffer();
			request.a(PacketTypeSsh2.USERAUTH_REQUEST);
			request.a(bwk.g());
			if (bwk.f() == AuthMethod.b)
			{
				// The false flag that follows marks a plain login, not a password change.
				request.a(serviceName);
				request.a("password");
				((IBooleanWriter)request).a(false);
				request.a(bwk.h());
			}
			else if (bwk.f() == AuthMethod.c)
			{
				request.a(serviceName);
				request.a("keyboard-interactive");
				// An empty language tag and empty submethods let the server choose the prompts.
				request.a("");
				request.a("");
			}
			else
			{
				SshKeySigner signer = null;
				StorageType storage = bwk.u();
				switch (storage)
				{
					case StorageType.WinStorage:
						signer = SshKeySigner.a(bwk.i(), bwk.h());
						break;
					case StorageType.Resource:
						signer = SshKeySigner.b(bwk.i(), bwk.h());
						break;
					case StorageType.Binary:
						signer = SshKeySigner.b(Encoding.ASCII.GetBytes(bwk.i()), bwk.h());
						break;
					case StorageType.Memory:
						signer = SshKeySigner.b(SecureStringHelper.GetBytes(bwk.i()), bwk.h());
						break;
					default:
						signer = SshKeySigner.c(bwk.i(), bwk.h());
						break;
				}
				// The signature covers the session id followed by the request fields, so it is
				// bound to this session. The field order must match the request built below.
				PacketBuffer signedData = new PacketBuffer();
				signedData.b(bwi);
				signedData.a(PacketTypeSsh2.USERAUTH_REQUEST);
				signedData.a(bwk.g());
				signedData.a(serviceName);
				signedData.a("publickey");
				((IBooleanWriter)signedData).a(true);
				signedData.a(SshBlobEncoder.a(signer.b()));
				signedData.b(signer.d());
				// The signature blob holds the algorithm name, then the raw signature bytes.
				PacketBuffer signature = new PacketBuffer();
				signature.a(SshBlobEncoder.a(signer.b()));
				signature.b(signer.c(signedData.b()));
				request.a(serviceName);
				request.a("publickey");
				((IBooleanWriter)request).a(true);
				request.a(SshBlobEncoder.a(signer.b()));
				request.b(signer.d());
				request.b(signature.b());
			}
			this.SendPayload(request.b());
			// Result c means prompts were answered, so reading goes on until the server sends
			// success or failure.
			do
			{
				bwo = this.ReadAuthResponse();
			}
			while (bwo == AuthResult.c);
			return bwo;
		}
		private AuthResult ReadAuthResponse()
		{
			PacketReader reader;
			PacketTypeSsh2 type;
			do
			{
				reader = new PacketReader(this.ReceivePacket().GetPayload());
				type = reader.e();
				if (type == PacketTypeSsh2.USERAUTH_FAILURE)
				{
					// Skips the list of methods that can continue; only the failure itself is
					// returned.
					BinaryHelper.GetString(reader.m());
					return AuthResult.b;
				}
			}
			while (type == PacketTypeSsh2.USERAUTH_BANNER);
			if (type == PacketTypeSsh2.USERAUTH_SUCCESS)
			{
				// From here on, incoming packets go to the session router instead of this reader.
				this.transport.a((IPacketHandler)new SshSessionRouter(this));
				return AuthResult.a;
			}
			if (type == PacketTypeSsh2.USERAUTH_INFO_REQUEST)
			{
				string name = BinaryHelper.GetString(reader.m());
				string instruction = BinaryHelper.GetString(reader.m());
				BinaryHelper.GetString(reader.m());
				int promptCount = reader.cjg();
				string[] prompts = new string[promptCount];
				string[] responses = new string[promptCount];
				for (int index = 0; index < promptCount; index++)
				{
					prompts[index] = BinaryHelper.GetString(reader.m());
					// The echo flag is read only to keep the reader aligned.
					reader.k();
					responses[index] = string.Empty;
				}
				// A request with no prompts still gets a response, with a count of zero.
				if (prompts.Length != 0)
				{
					this.bwh.a(name, instruction, prompts, responses);
				}
				this.SendInfoResponse(responses);
				return AuthResult.c;
			}
			throw new SshException("protocol error: unexpected packet type " + type);
		}
		private void SendInfoResponse(string[] responses)
		{
			PacketBuffer response = new PacketBuffer();
			response.a(PacketTypeSsh2.USERAUTH_INFO_RESPONSE);
			response.b(responses.Length);
			for (int index = 0; index < responses.Length; index++)
			{
				response.a(responses[index]);
			}
			this.SendPayload(response.b());
		}
		public AuthResult DoKeyboardInteractiveAuth2(string[] responses)
		{
			if (bwk.f() != AuthMethod.c)
			{
				throw new SshException("DoKeyboardInteractiveAuth() must be called with keyboard-interactive authentication");
			}
			PacketBuffer response = new PacketBuffer();
			response.a(PacketTypeSsh2.USERAUTH_INFO_RESPONSE);
			response.b(responses.Length);
			foreach (string answer in responses)
			{
				response.a(answer);
			}
			this.SendPayload(response.b());
			base.bwo = this.ReadAuthResponse();
			// On failure, keyboard-interactive is restarted once. The result of that restart can
			// itself be c if the server sends new prompts, which go through the callback.
			if (bwo == AuthResult.b)
			{
				PacketBuffer retry = new PacketBuffer();
				retry.a(PacketTypeSsh2.USERAUTH_REQUEST);
				retry.a(bwk.g());
				retry.a("ssh-connection");
				retry.a("keyboard-interactive");
				retry.a("");
				retry.a("");
				this.SendPayload(retry.b());
				base.bwo = this.ReadAuthResponse();
			}
			return bwo;
		}
		public override ISshChannel OpenDirectTcpipChannel(ISshDataWriter writer, string remoteHost, int remotePort, string originHost, int originPort)
		{
			// The channel is returned at once; the server's confirmation arrives later through
			// ProcessPacket.
			SshChannel channel = new SshChannel((ErrorReporter)this, writer, ChannelKind.c);
			PacketBuffer request = new PacketBuffer();
			request.a(PacketTypeSsh2.CHANNEL_OPEN);
			request.a("direct-tcpip");
			request.b(channel.d());
			// These fill the initial window and maximum packet size fields, in that order.
			request.b(bwk.r());
			request.b(bwk.s());
			request.a(remoteHost);
			request.b(remotePort);
			request.a(originHost);
			request.b(originPort);
			this.SendPayload(request.b());
			return channel;
		}
		public override void RequestPortForward(string address, int port)
		{
			PacketBuffer request = new PacketBuffer();
			request.a(PacketTypeSsh2.GLOBAL_REQUEST);
			request.a("tcpip-forward");
			((IBooleanWriter)request).a(true);
			request.a(address);
			request.b(port);
			// Set before sending so that a reply arriving right away is already expected. The next
			// packet other than DISCONNECT is taken as the reply, whatever its type.
			this.awaitingGlobalReply = true;
			this.SendPayload(request.b());
		}
		public override void CancelPortForward(string address, int port)
		{
			PacketBuffer request = new PacketBuffer();
			request.a(PacketTypeSsh2.GLOBAL_REQUEST);
			request.a("cancel-tcpip-forward");
			((IBooleanWriter)request).a(true);
			request.a(address);
			request.b(port);
			this.SendPayload(request.b());
		}
		private void HandleChannelOpen(ISshChannelAcceptor acceptor, PacketReader reader)
		{
			// Channel type, then the peer's channel number, its initial window (skipped) and its
			// maximum packet size.
			BinaryHelper.GetString(reader.m());
			int senderChannel = reader.cjg();
			reader.cjg();
			int maxPacketSize = reader.cjg();
			string connectedHost = BinaryHelper.GetString(reader.m());
			int connectedPort = reader.cjg();
			string originHost = BinaryHelper.GetString(reader.m());
			int originPort = reader.cjg();
			ChannelOpenResult result = acceptor.a(connectedHost, connectedPort, originHost, originPort);
			PacketBuffer reply = new PacketBuffer();
			if (result.a)
			{
				SshChannel channel = new SshChannel((ErrorReporter)this, result.b, ChannelKind.d, senderChannel, bwk.r(), maxPacketSize);
				reply.a(PacketTypeSsh2.CHANNEL_OPEN_CONFIRMATION);
				reply.b(senderChannel);
				reply.b(channel.d());
				reply.b(bwk.r());
				reply.b(bwk.s());
				// The acceptor gets the channel before the confirmation is sent.
				acceptor.a(result.b, (ISshChannel)channel);
			}
			else
			{
				// A rejection carries the acceptor's reason code and description, with an empty
				// language tag.
				reply.a(PacketTypeSsh2.CHANNEL_OPEN_FAILURE);
				reply.b(senderChannel);
				reply.b(result.c);
				reply.a(result.d);
				reply.a("");
			}
			this.SendPayload(reply.b());
		}
		internal void SendPayload(byte[] data)
		{
			this.SendPayloadRange(data, 0, data.Length);
		}
		internal void SendPayloadRange(byte[] data, int offset, int count)
		{
			object sync;
			// The lock keeps sequence numbers in step with the order of writes on the stream.
			// Channel lookup in ProcessPacket takes the same lock.
			sync = this.bwl;
			bool locked = false;
			try
			{
				global::System.Threading.Monitor.Enter(sync);
				locked = true;
				// Before encryption is active, padding is to 8-byte blocks.
				SshPacket packet = SshPacket.CreateWithPadding(data, offset, count, (this.bwj == null) ? 8 : this.bwj.OutputBlockSize, bwk.p());
				if (this.outboundMac != null)
				{
					packet.ComputeMac(this.outboundMac, this.outboundSequence);
				}
				// The sequence number counts every packet, with or without a MAC, since the MAC of
				// later packets is computed over it.
				this.outboundSequence++;
				packet.WriteEncrypted(this.bwg, this.bwj);
			}
			finally
			{
				if (locked)
				{
					global::System.Threading.Monitor.Exit(sync);
				}
			}
		}
		internal SshPacket ReceivePacket()
		{
			SshPacket packet;
			// IGNORE and DEBUG messages are consumed here and never returned to the caller.
			while (true)
			{
				packet = null;
				PacketReadResult result = (PacketReadResult)(object)this.transport.a();
				if (!result.b())
				{
					result.i();
					if (result.g() == TransportErrorKind.c)
					{
						throw new SshException(result.h());
					}
					if (result.g() == TransportErrorKind.b)
					{
						throw new SshException("socket closed");
					}
				}
				packet = result.c();
				PacketReader reader = new PacketReader(packet.GetPayload());
				PacketTypeSsh2 type = reader.e();
				if (type == PacketTypeSsh2.IGNORE)
				{
					if (this.bwh != null)
					{
						this.bwh.a(reader.m());
					}
				}
				else
				{
					if (type != PacketTypeSsh2.DEBUG)
						break;
					bool alwaysDisplay = reader.k();
					if (this.bwh != null)
					{
						this.bwh.a(alwaysDisplay, reader.m());
					}
				}
			}
			return packet;
		}
		internal void DispatchPacket(SshPacket packet)
		{
			try
			{
				this.ProcessPacket(packet);
			}
			catch (global::System.Exception ex)
			{
				// Exceptions never propagate. They are reported to the host only while the
				// connection is not closed.
				if (!this.bwm)
				{
					this.bwh.a(ex, ex.Message);
				}
			}
		}
		private bool ProcessPacket(SshPacket packet)
		{
			PacketReader reader = new PacketReader(packet.GetPayload());
			PacketTypeSsh2 type = reader.e();
			// The order of checks matters: a pending global reply takes the next packet before
			// channel or key-exchange handling.
			if (type == PacketTypeSsh2.DISCONNECT)
			{
				reader.cjg();
				this.bwh.a();
				return false;
			}
			if (this.awaitingGlobalReply)
			{
				if (type != PacketTypeSsh2.REQUEST_SUCCESS)
				{
					this.bwh.a((byte)(int)type, reader.f());
				}
				this.awaitingGlobalReply = false;
				return true;
			}
			if (type == PacketTypeSsh2.CHANNEL_OPEN)
			{
				this.HandleChannelOpen(this.bwh, reader);
				return true;
			}
			// 91 to 100 are the channel messages from CHANNEL_OPEN_CONFIRMATION to
			// CHANNEL_FAILURE, each starting with the recipient channel. Packets for unknown
			// channels are dropped.
			if ((int)type >= 91 && (int)type <= 100)
			{
				int channelId = reader.cjg();
				object sync = this.bwl;
				bool locked = false;
				try
				{
					global::System.Threading.Monitor.Enter(sync);
					locked = true;
					ErrorReporter.it entry = base.a(channelId);
					if (entry != null)
					{
						((SshChannel)(object)entry.b()).a(entry.b().h(), type, 5 + reader.p(), reader);
					}
				}
				finally
				{
					if (locked)
					{
						global::System.Threading.Monitor.Exit(sync);
					}
				}
				return true;
			}
			if (type == PacketTypeSsh2.IGNORE)
			{
				this.bwh.a(reader.m());
				return true;
			}
			// While a re-key runs, every remaining packet goes to the exchange. Once the exchange
			// clears keyExchange, u() runs.
			if (this.keyExchange != null)
			{
				this.keyExchange.f(packet);
				if (this.keyExchange == null)
				{
					this.u();
				}
				return true;
			}
			if (type == PacketTypeSsh2.KEXINIT)
			{
				// A server KEXINIT starts a re-key that keeps the current session id.
				this.keyExchange = new KeyExchange(this, this.bwi);
				this.keyExchange.f(packet);
				return true;
			}
			this.bwh.a((byte)(int)type, reader.f());
			return false;
		}
		public override void Disconnect(string reason)
		{
			PacketBuffer message;
			if (this.bwm)
			{
				return;
			}
			message = new PacketBuffer();
			message.a(PacketTypeSsh2.DISCONNECT);
			// Reason code 0, then the text and an empty language tag. The stream is flushed before
			// it is closed.
			message.b(0);
			message.a(reason);
			message.a("");
			this.SendPayload(message.b());
			this.bwg.h();
			this.bwm = true;
			this.bwg.i();
		}
		public override void Close()
		{
			if (this.bwm)
			{
				return;
			}
			this.bwm = true;
			this.bwg.i();
		}
		public override void SendIgnore(string data)
		{
			PacketBuffer message = new PacketBuffer();
			message.a(PacketTypeSsh2.IGNORE);
			message.a(data);
			this.SendPayload(message.b());
		}
		public void StartKeyExchange()
		{
			this.keyExchange = new KeyExchange(this, this.bwi);
			this.keyExchange.m();
		}
		internal void ActivateEncryption(byte[] sessionId, ICryptoTransform encryptor, ICryptoTransform decryptor, IMacProvider outgoingMac, IMacProvider incomingMac)
		{
			this.bwi = sessionId;
			this.bwj = encryptor;
			this.outboundMac = outgoingMac;
			// The incoming MAC is used only when bwk.q() is set. Clearing keyExchange ends re-key
			// routing in ProcessPacket.
			this.transport.a(decryptor, this.bwk.q() ? incomingMac : null);
			this.keyExchange = null;
		}
		/// <summary>
		/// Outbound and inbound keys can switch at different times; only the inbound switch ends
		/// the exchange.
		/// </summary>
		internal void SetOutboundKeys(byte[] sessionId, ICryptoTransform encryptor, IMacProvider outgoingMac)
		{
			this.bwi = sessionId;
			this.bwj = encryptor;
			this.outboundMac = outgoingMac;
		}
		internal void SetInboundCipher(ICryptoTransform decryptor, IMacProvider incomingMac)
		{
			this.transport.a(decryptor, this.bwk.q() ? incomingMac : null);
			this.keyExchange = null;
		}
	}
}

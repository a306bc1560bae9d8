/*
 * Authenticates a client over an SSH2 connection and then acts as the hub for its packets.
 * Authenticate runs the first key exchange, requests the ssh-userauth service and sends one
 * user-auth request (password, keyboard-interactive or public key), then reads replies until
 * success or failure. On success the transport handler is swapped for a session router. Every
 * outgoing packet goes through SendPayloadRange, which pads, MACs and encrypts it under syncRoot
 * with a running sequence number. ProcessPacket classifies incoming packets, and the shared
 * keyExchange and awaitingGlobalReply fields decide whether a packet belongs to a re-key, a
 * port-forward reply or a channel.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Devart.Common;
using Devart.Cryptography;

namespace Devart.Security.Ssh
{
	internal sealed class SshUserAuthenticator : ErrorReporter
	{
		/// <summary>
		/// Counts every packet sent, with or without a MAC, and is passed to the MAC so that each
		/// packet's code depends on its position in the stream.
		/// </summary>
		private int outboundSequence;
		private IMacProvider outboundMac;
		private SshAuthCredentials credentials;
		private PacketTransport transport;
		/// <summary>
		/// Set by RequestPortForward; ProcessPacket then treats the next packet that is not
		/// DISCONNECT as the reply and clears the flag.
		/// </summary>
		private bool awaitingGlobalReply;
		/// <summary>
		/// Non-null while a key exchange is in progress; ProcessPacket routes packets to it and
		/// IsKeyExchanging reports it.
		/// </summary>
		private KeyExchange keyExchange;

		public SshUserAuthenticator(SshHostContext host, ISshChannelAcceptor acceptor, string userName, string password) : base(host, acceptor)
		{
			this.credentials = new SshAuthCredentials();
			((IAuthCredentials)this.credentials).UserName = userName;
			((IAuthCredentials)this.credentials).Password = password;
			((IAuthCredentials)this.credentials).ServerVersion = host.GetServerVersion();
			this.credentials.ClientVersion = host.GetClientVersion();
			// During authentication the transport delivers packets into a PacketReadResult, which
			// ReceivePacket casts back and waits on. After success this handler is replaced.
			this.transport = new PacketTransport(null);
			this.transport.SetHandler(new PacketReadResult());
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
			this.stream = stream;
			KeyExchange initialExchange = new KeyExchange(this, null);
			// If the first key exchange fails, the stream is closed and no service request is
			// sent.
			if (!initialExchange.RunInitialExchange())
			{
				this.stream.Close();
				return AuthResult.Failure;
			}
			this.RequestService("ssh-userauth");
			this.authResult = this.SendAuthRequest();
			return this.authResult;
		}
		/// <summary>
		/// Sends SERVICE_REQUEST and blocks for the next packet that is not IGNORE or DEBUG.
		/// Anything other than a SERVICE_ACCEPT naming the same service throws.
		/// </summary>
		private void RequestService(string serviceName)
		{
			PacketBuffer request = new PacketBuffer();
			request.WriteType(PacketTypeSsh2.SERVICE_REQUEST);
			request.WriteString(serviceName);
			this.SendPayload(request.GetBytes());
			PacketReader reader = new PacketReader(this.ReceivePacket().GetPayload());
			PacketTypeSsh2 type = reader.ReadType();
			if (type != PacketTypeSsh2.SERVICE_ACCEPT)
			{
				throw new SshException("service establishment failed " + type);
			}
			string acceptedName = BinaryHelper.GetString(reader.ReadString());
			if (serviceName != acceptedName)
			{
				throw new SshException("protocol error");
			}
		}
		private AuthResult SendAuthRequest()
		{
			string serviceName = "ssh-connection";
			PacketBuffer request = new PacketBuffer();
			request.WriteType(PacketTypeSsh2.USERAUTH_REQUEST);
			// The user name is taken from hostContext, not from credentials.
			request.WriteString(hostContext.GetUser());
			if (hostContext.GetAuthMethod() == AuthMethod.Password)
			{
				request.WriteString(serviceName);
				// The password method is followed by false, meaning this is not a password change,
				// and then the current password.
				request.WriteString("password");
				((IBooleanWriter)request).WriteBoolean(false);
				request.WriteString(hostContext.GetPassword());
			}
			else if (hostContext.GetAuthMethod() == AuthMethod.KeyboardInteractive)
			{
				request.WriteString(serviceName);
				request.WriteString("keyboard-interactive");
				// The two empty strings are the language tag and the submethods.
				request.WriteString("");
				request.WriteString("");
			}
			else
			{
				SshKeySigner signer = null;
				StorageType storage = hostContext.GetStorageType();
				// Loads the signing key from the store chosen by the storage type, and any value
				// not listed reads it from a file. Binary passes the key text as ASCII bytes, and
				// Memory passes it through SecureStringHelper.
				switch (storage)
				{
					case StorageType.WinStorage:
						signer = SshKeySigner.FromRegistry(hostContext.GetPrivateKey(), hostContext.GetPassword());
						break;
					case StorageType.Resource:
						signer = SshKeySigner.FromResource(hostContext.GetPrivateKey(), hostContext.GetPassword());
						break;
					case StorageType.Binary:
						signer = SshKeySigner.FromKeyText(Encoding.ASCII.GetBytes(hostContext.GetPrivateKey()), hostContext.GetPassword());
						break;
					case StorageType.Memory:
						signer = SshKeySigner.FromKeyText(SecureStringHelper.GetBytes(hostContext.GetPrivateKey()), hostContext.GetPassword());
						break;
					default:
						signer = SshKeySigner.FromFile(hostContext.GetPrivateKey(), hostContext.GetPassword());
						break;
				}
				// The signed data is the session id followed by the same fields the request
				// carries before its signature, with the boolean set to true. A change to one must
				// be mirrored in the other, or the server's check of the signature fails.
				PacketBuffer signedData = new PacketBuffer();
				signedData.WriteString(sessionId);
				signedData.WriteType(PacketTypeSsh2.USERAUTH_REQUEST);
				signedData.WriteString(hostContext.GetUser());
				signedData.WriteString(serviceName);
				signedData.WriteString("publickey");
				((IBooleanWriter)signedData).WriteBoolean(true);
				signedData.WriteString(SshBlobEncoder.GetAlgorithmName(signer.GetAlgorithm()));
				signedData.WriteString(signer.GetPublicKeyBlob());
				// The signature travels as its own blob: the algorithm name, then the raw
				// signature bytes.
				PacketBuffer signature = new PacketBuffer();
				signature.WriteString(SshBlobEncoder.GetAlgorithmName(signer.GetAlgorithm()));
				signature.WriteString(signer.Sign(signedData.GetBytes()));
				request.WriteString(serviceName);
				request.WriteString("publickey");
				((IBooleanWriter)request).WriteBoolean(true);
				request.WriteString(SshBlobEncoder.GetAlgorithmName(signer.GetAlgorithm()));
				request.WriteString(signer.GetPublicKeyBlob());
				request.WriteString(signature.GetBytes());
			}
			this.SendPayload(request.GetBytes());
			// PromptsAnswered means prompts were answered, so reading goes on until the server sends
			// success or failure.
			do
			{
				authResult = this.ReadAuthResponse();
			}
			while (authResult == AuthResult.PromptsAnswered);
			return authResult;
		}
		private AuthResult ReadAuthResponse()
		{
			PacketReader reader;
			PacketTypeSsh2 type;
			do
			{
				// BANNER packets are read and dropped. FAILURE ends the call at once, and the
				// method list it carries is read and discarded.
				reader = new PacketReader(this.ReceivePacket().GetPayload());
				type = reader.ReadType();
				if (type == PacketTypeSsh2.USERAUTH_FAILURE)
				{
					BinaryHelper.GetString(reader.ReadString());
					return AuthResult.Failure;
				}
			}
			while (type == PacketTypeSsh2.USERAUTH_BANNER);
			if (type == PacketTypeSsh2.USERAUTH_SUCCESS)
			{
				// From here on, packets go to the session router instead of the PacketReadResult
				// that ReceivePacket reads.
				this.transport.SetHandler(new SshSessionRouter(this));
				return AuthResult.Success;
			}
			if (type == PacketTypeSsh2.USERAUTH_INFO_REQUEST)
			{
				string name = BinaryHelper.GetString(reader.ReadString());
				string instruction = BinaryHelper.GetString(reader.ReadString());
				// The language tag is read only to move the reader past it.
				BinaryHelper.GetString(reader.ReadString());
				int promptCount = reader.ReadUInt32();
				string[] prompts = new string[promptCount];
				string[] responses = new string[promptCount];
				for (int index = 0; index < promptCount; index++)
				{
					prompts[index] = BinaryHelper.GetString(reader.ReadString());
					// Each prompt's echo flag is read and ignored. Each response starts empty, so
					// a prompt the callback leaves unanswered is sent as an empty string.
					reader.ReadBoolean();
					responses[index] = string.Empty;
				}
				// A request with no prompts skips the callback but is still answered, with a count
				// of zero.
				if (prompts.Length != 0)
				{
					this.channelAcceptor.OnPrompts(name, instruction, prompts, responses);
				}
				this.SendInfoResponse(responses);
				return AuthResult.PromptsAnswered;
			}
			throw new SshException("protocol error: unexpected packet type " + type);
		}
		private void SendInfoResponse(string[] responses)
		{
			PacketBuffer response = new PacketBuffer();
			response.WriteType(PacketTypeSsh2.USERAUTH_INFO_RESPONSE);
			response.WriteUInt32(responses.Length);
			for (int index = 0; index < responses.Length; index++)
			{
				response.WriteString(responses[index]);
			}
			this.SendPayload(response.GetBytes());
		}
		public AuthResult DoKeyboardInteractiveAuth2(string[] responses)
		{
			// Sends caller-supplied answers to a pending INFO_REQUEST and reads one reply. Unlike
			// SendAuthRequest it does not loop, so PromptsAnswered is returned to the caller.
			// Throws unless keyboard-interactive is the configured method.
			if (hostContext.GetAuthMethod() != AuthMethod.KeyboardInteractive)
			{
				throw new SshException("DoKeyboardInteractiveAuth() must be called with keyboard-interactive authentication");
			}
			PacketBuffer response = new PacketBuffer();
			response.WriteType(PacketTypeSsh2.USERAUTH_INFO_RESPONSE);
			response.WriteUInt32(responses.Length);
			foreach (string answer in responses)
			{
				response.WriteString(answer);
			}
			this.SendPayload(response.GetBytes());
			authResult = this.ReadAuthResponse();
			// On failure, keyboard-interactive is restarted once. The result of that restart can
			// itself be PromptsAnswered if the server sends new prompts, which go through the callback.
			if (authResult == AuthResult.Failure)
			{
				PacketBuffer retry = new PacketBuffer();
				retry.WriteType(PacketTypeSsh2.USERAUTH_REQUEST);
				retry.WriteString(hostContext.GetUser());
				retry.WriteString("ssh-connection");
				retry.WriteString("keyboard-interactive");
				retry.WriteString("");
				retry.WriteString("");
				this.SendPayload(retry.GetBytes());
				authResult = this.ReadAuthResponse();
			}
			return authResult;
		}
		public override ISshChannel OpenDirectTcpipChannel(ISshDataWriter writer, string remoteHost, int remotePort, string originHost, int originPort)
		{
			// The channel is created first to obtain its local id. The method returns without
			// waiting, and the server's confirmation or failure reaches the channel later through
			// ProcessPacket's channel-id branch.
			SshChannel channel = new SshChannel(this, writer, ChannelKind.DirectTcpip);
			PacketBuffer request = new PacketBuffer();
			request.WriteType(PacketTypeSsh2.CHANNEL_OPEN);
			request.WriteString("direct-tcpip");
			request.WriteUInt32(channel.GetLocalId());
			request.WriteUInt32(hostContext.GetWindowSize());
			request.WriteUInt32(hostContext.GetMaxPacketSize());
			request.WriteString(remoteHost);
			request.WriteUInt32(remotePort);
			request.WriteString(originHost);
			request.WriteUInt32(originPort);
			this.SendPayload(request.GetBytes());
			return channel;
		}
		public override void RequestPortForward(string address, int port)
		{
			PacketBuffer request = new PacketBuffer();
			request.WriteType(PacketTypeSsh2.GLOBAL_REQUEST);
			request.WriteString("tcpip-forward");
			((IBooleanWriter)request).WriteBoolean(true);
			request.WriteString(address);
			request.WriteUInt32(port);
			// The flag is raised before sending, so the reply cannot be processed before the flag
			// is set.
			this.awaitingGlobalReply = true;
			this.SendPayload(request.GetBytes());
		}
		public override void CancelPortForward(string address, int port)
		{
			PacketBuffer request = new PacketBuffer();
			request.WriteType(PacketTypeSsh2.GLOBAL_REQUEST);
			request.WriteString("cancel-tcpip-forward");
			((IBooleanWriter)request).WriteBoolean(true);
			request.WriteString(address);
			request.WriteUInt32(port);
			this.SendPayload(request.GetBytes());
		}
		private void HandleChannelOpen(ISshChannelAcceptor acceptor, PacketReader reader)
		{
			// Reads a forwarded-channel open in order: the channel type (discarded), the server's
			// channel id, the initial window (discarded), the maximum packet size, then the
			// connected host and port and the originator host and port.
			BinaryHelper.GetString(reader.ReadString());
			int senderChannel = reader.ReadUInt32();
			reader.ReadUInt32();
			int maxPacketSize = reader.ReadUInt32();
			string connectedHost = BinaryHelper.GetString(reader.ReadString());
			int connectedPort = reader.ReadUInt32();
			string originHost = BinaryHelper.GetString(reader.ReadString());
			int originPort = reader.ReadUInt32();
			ChannelOpenResult result = acceptor.OnForwardedChannelRequest(connectedHost, connectedPort, originHost, originPort);
			PacketBuffer reply = new PacketBuffer();
			// On acceptance the new channel keeps senderChannel as its remote id. The confirmation
			// echoes that id as recipient and gives this side's local id, window size and packet
			// size.
			if (result.Accepted)
			{
				SshChannel channel = new SshChannel(this, result.Writer, ChannelKind.ForwardedTcpip, senderChannel, hostContext.GetWindowSize(), maxPacketSize);
				reply.WriteType(PacketTypeSsh2.CHANNEL_OPEN_CONFIRMATION);
				reply.WriteUInt32(senderChannel);
				reply.WriteUInt32(channel.GetLocalId());
				reply.WriteUInt32(hostContext.GetWindowSize());
				reply.WriteUInt32(hostContext.GetMaxPacketSize());
				acceptor.OnChannelAccepted(result.Writer, channel);
			}
			else
			{
				reply.WriteType(PacketTypeSsh2.CHANNEL_OPEN_FAILURE);
				reply.WriteUInt32(senderChannel);
				reply.WriteUInt32(result.ReasonCode);
				reply.WriteString(result.Description);
				// The last string is an empty language tag.
				reply.WriteString("");
			}
			this.SendPayload(reply.GetBytes());
		}
		internal void SendPayload(byte[] data)
		{
			this.SendPayloadRange(data, 0, data.Length);
		}
		internal void SendPayloadRange(byte[] data, int offset, int count)
		{
			lock (this.syncRoot)
			{
				// Padding aligns the packet to the cipher's block size, or to 8 bytes before any
				// cipher is set.
				SshPacket packet = SshPacket.CreateWithPadding(data, offset, count, (this.outboundCipher == null) ? 8 : this.outboundCipher.OutputBlockSize, hostContext.GetRandom());
				// The MAC uses the sequence number before it is incremented. Computing,
				// incrementing and writing all happen under syncRoot, so the numbers match the
				// order on the wire.
				if (this.outboundMac != null)
				{
					packet.ComputeMac(this.outboundMac, this.outboundSequence);
				}
				this.outboundSequence++;
				packet.WriteEncrypted(this.stream, this.outboundCipher);
			}
		}
		internal SshPacket ReceivePacket()
		{
			// Blocks on the PacketReadResult until a packet is available; a transport error or a
			// closed socket becomes SshException. IGNORE and DEBUG packets are passed to the
			// acceptor, if there is one, and skipped, so the caller only ever sees other types.
			SshPacket packet;
			while (true)
			{
				PacketReadResult result = (PacketReadResult)this.transport.GetHandler();
				if (!result.HasPacket())
				{
					result.WaitForPacket();
					if (result.GetErrorKind() == TransportErrorKind.Error)
					{
						throw new SshException(result.GetErrorMessage());
					}
					if (result.GetErrorKind() == TransportErrorKind.Closed)
					{
						throw new SshException("socket closed");
					}
				}
				packet = result.TakePacket();
				PacketReader reader = new PacketReader(packet.GetPayload());
				PacketTypeSsh2 type = reader.ReadType();
				if (type == PacketTypeSsh2.IGNORE)
				{
					if (this.channelAcceptor != null)
					{
						this.channelAcceptor.OnIgnore(reader.ReadString());
					}
				}
				else
				{
					if (type != PacketTypeSsh2.DEBUG)
						break;
					bool alwaysDisplay = reader.ReadBoolean();
					if (this.channelAcceptor != null)
					{
						this.channelAcceptor.OnDebug(alwaysDisplay, reader.ReadString());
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
			catch (Exception ex)
			{
				// Errors that arrive after Close or Disconnect are dropped; otherwise they go to
				// the acceptor. The return value of ProcessPacket is not used here.
				if (!this.closed)
				{
					this.channelAcceptor.OnError(ex, ex.Message);
				}
			}
		}
		private bool ProcessPacket(SshPacket packet)
		{
			PacketReader reader = new PacketReader(packet.GetPayload());
			PacketTypeSsh2 type = reader.ReadType();
			// DISCONNECT is checked first, so it is never taken as the reply to a pending global
			// request.
			if (type == PacketTypeSsh2.DISCONNECT)
			{
				reader.ReadUInt32();
				this.channelAcceptor.OnDisconnected();
				return false;
			}
			// While a port-forward reply is pending, any other packet is taken as that reply.
			// REQUEST_SUCCESS is dropped silently, anything else is reported as unhandled, and the
			// flag is cleared either way.
			if (this.awaitingGlobalReply)
			{
				if (type != PacketTypeSsh2.REQUEST_SUCCESS)
				{
					this.channelAcceptor.OnUnhandledPacket((byte)type, reader.ReadRest());
				}
				this.awaitingGlobalReply = false;
				return true;
			}
			if (type == PacketTypeSsh2.CHANNEL_OPEN)
			{
				this.HandleChannelOpen(this.channelAcceptor, reader);
				return true;
			}
			// Channel messages carry the recipient channel id first. The lookup and dispatch run
			// under syncRoot, and a message for an unknown id is dropped.
			if (type >= PacketTypeSsh2.CHANNEL_OPEN_CONFIRMATION && type <= PacketTypeSsh2.CHANNEL_FAILURE)
			{
				int channelId = reader.ReadUInt32();
				lock (this.syncRoot)
				{
					ChannelEntry entry = GetChannelEntry(channelId);
					if (entry != null)
					{
						((SshChannel)entry.GetChannel()).HandleMessage(entry.GetChannel().GetWriter(), type, 5 + reader.GetRemainingLength(), reader);
					}
				}
				return true;
			}
			if (type == PacketTypeSsh2.IGNORE)
			{
				this.channelAcceptor.OnIgnore(reader.ReadString());
				return true;
			}
			// While a re-key runs, every remaining packet goes to the exchange. Once the exchange
			// clears keyExchange, FlushChannels() runs.
			if (this.keyExchange != null)
			{
				this.keyExchange.HandlePacket(packet);
				if (this.keyExchange == null)
				{
					this.FlushChannels();
				}
				return true;
			}
			// A KEXINIT that arrives outside a re-key means the server is starting one; the
			// current session id is passed to the new exchange.
			if (type == PacketTypeSsh2.KEXINIT)
			{
				this.keyExchange = new KeyExchange(this, this.sessionId);
				this.keyExchange.HandlePacket(packet);
				return true;
			}
			this.channelAcceptor.OnUnhandledPacket((byte)type, reader.ReadRest());
			return false;
		}
		public override void Disconnect(string reason)
		{
			if (this.closed)
			{
				return;
			}
			// Sends reason code 0 with the text and an empty language tag. The stream is flushed
			// before closed is set and the stream is closed, and a second call does nothing.
			PacketBuffer message = new PacketBuffer();
			message.WriteType(PacketTypeSsh2.DISCONNECT);
			message.WriteUInt32(0);
			message.WriteString(reason);
			message.WriteString("");
			this.SendPayload(message.GetBytes());
			this.stream.Flush();
			this.closed = true;
			this.stream.Close();
		}
		/// <summary>
		/// Closes the stream without sending DISCONNECT, and, like Disconnect, does nothing once
		/// closed.
		/// </summary>
		public override void Close()
		{
			if (this.closed)
			{
				return;
			}
			this.closed = true;
			this.stream.Close();
		}
		public override void SendIgnore(string data)
		{
			PacketBuffer message = new PacketBuffer();
			message.WriteType(PacketTypeSsh2.IGNORE);
			message.WriteString(data);
			this.SendPayload(message.GetBytes());
		}
		public void StartKeyExchange()
		{
			// A client-started re-key: keyExchange is set before KEXINIT goes out, so the server's
			// reply is routed to it.
			this.keyExchange = new KeyExchange(this, this.sessionId);
			this.keyExchange.SendKexInit();
		}
		internal void ActivateEncryption(byte[] sessionId, ICryptoTransform encryptor, ICryptoTransform decryptor, IMacProvider outgoingMac, IMacProvider incomingMac)
		{
			// Switches both directions at once; SendPayloadRange picks up the new outbound cipher
			// and MAC on the next packet it sends.
			this.sessionId = sessionId;
			this.outboundCipher = encryptor;
			this.outboundMac = outgoingMac;
			// The incoming MAC is used only when hostContext.ShouldCheckMac() is set. Clearing keyExchange ends re-key
			// routing in ProcessPacket.
			this.transport.SetInboundKeys(decryptor, this.hostContext.ShouldCheckMac() ? incomingMac : null);
			this.keyExchange = null;
		}
		/// <summary>
		/// SetOutboundKeys and SetInboundCipher together do what ActivateEncryption does, which
		/// lets the two directions switch at different points. Only the inbound half clears
		/// keyExchange.
		/// </summary>
		internal void SetOutboundKeys(byte[] sessionId, ICryptoTransform encryptor, IMacProvider outgoingMac)
		{
			this.sessionId = sessionId;
			this.outboundCipher = encryptor;
			this.outboundMac = outgoingMac;
		}
		internal void SetInboundCipher(ICryptoTransform decryptor, IMacProvider incomingMac)
		{
			this.transport.SetInboundKeys(decryptor, this.hostContext.ShouldCheckMac() ? incomingMac : null);
			this.keyExchange = null;
		}
	}
}

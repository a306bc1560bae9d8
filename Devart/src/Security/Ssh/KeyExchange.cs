/*
 * Negotiates algorithms, runs a Diffie-Hellman exchange with generator 2, checks the server's host
 * key signature and derives the AES-CTR ciphers and HMACs for both directions. RunInitialExchange
 * drives the first exchange synchronously, pulling packets in order with Expect; a re-key reaches
 * the same ServerInit and Reply steps one packet at a time through HandlePacket. ServerInit fills
 * chosen, x and e, which Reply needs, so the server's KEXINIT must come before KEXDH_REPLY. The
 * first exchange hash becomes the session id unless one was passed in, and every key derivation
 * mixes it in.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Devart.Common;
using Devart.Cryptography;
using Devart.Cryptography.Ed;
using Devart.Cryptography.PKI;

namespace Devart.Security.Ssh
{
	// diffie-hellman-group14-sha256 with an ssh-rsa or ssh-dss host key, aes-ctr and hmac. The
	// first exchange runs on the caller's thread; a re-key is driven by the packets handed to HandlePacket.
	internal class KeyExchange
	{
		/// <summary>
		/// The Diffie-Hellman modulus p; ServerInit computes e = 2^x mod p with it.
		/// </summary>
		private static readonly BigNumber Prime = new BigNumber(EdByteComparer.FromHex("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AACAA68FFFFFFFFFFFFFFFF"));

		/// <summary>
		/// Our ten KEXINIT name-lists in protocol order: key exchange, host key, then cipher, MAC
		/// and compression, each client-to-server then server-to-client, and the two language
		/// lists; only the first six are negotiated, their indexes matching chosen.
		/// </summary>
		private static readonly string[] Lists = { "diffie-hellman-group14-sha256", "ssh-rsa,ssh-dss", "aes128-ctr,aes256-ctr", "aes128-ctr,aes256-ctr", "hmac-sha2-256,hmac-sha1", "hmac-sha2-256,hmac-sha1", "none", "none", "", "" };

		private readonly SshUserAuthenticator authenticator;

		/// <summary>
		/// Null until the first exchange hash fills it, unless the constructor was given one.
		/// </summary>
		private byte[] sessionId;

		/// <summary>
		/// Our exact KEXINIT payload, kept because the exchange hash covers the bytes sent, random
		/// cookie included.
		/// </summary>
		private byte[] clientInit;

		private byte[] serverInit;

		/// <summary>
		/// Negotiated names by list index: 2 and 3 are the outgoing and incoming ciphers, 4 and 5
		/// the outgoing and incoming MACs.
		/// </summary>
		private string[] chosen;

		private BigNumber x;

		private BigNumber e;

		private ICryptoTransform encryptor;

		private ICryptoTransform decryptor;

		private IMacProvider outgoingMac;

		private IMacProvider incomingMac;

		public KeyExchange(SshUserAuthenticator authenticator, byte[] sessionId)
		{
			this.authenticator = authenticator;
			this.sessionId = sessionId;
		}

		/// <summary>
		/// Returns false when no algorithm is common or the host signature fails; a packet of the
		/// wrong type makes Expect throw SshException.
		/// </summary>
		public bool RunInitialExchange()
		{
			SendKexInit();
			if (!ServerInit(Expect(PacketTypeSsh2.KEXINIT)) || !Reply(Expect(PacketTypeSsh2.KEXDH_REPLY), false))
			{
				return false;
			}
			// Once the server's NEWKEYS arrives, MacLength is set before activation so the
			// transport counts the new MAC when it cuts the next encrypted packet, and only then
			// do both directions switch.
			Expect(PacketTypeSsh2.NEWKEYS);
			((PacketTransport)authenticator.Transport).MacLength = incomingMac.GetMacLength();
			authenticator.ActivateEncryption(sessionId, encryptor, decryptor, outgoingMac, incomingMac);
			return true;
		}

		public void SendKexInit()
		{
			byte[] cookie = new byte[16];
			RandomNumberGenerator.Create().GetBytes(cookie);
			PacketBuffer init = new PacketBuffer();
			init.WriteType(PacketTypeSsh2.KEXINIT);
			init.WriteBytes(cookie);
			foreach (string list in Lists)
			{
				init.WriteString(list);
			}
			((IBooleanWriter)init).WriteBoolean(false);
			// Follows first_kex_packet_follows = false; this is the reserved zero word that ends
			// KEXINIT.
			init.WriteUInt32(0);
			clientInit = init.GetBytes();
			authenticator.SendPayload(clientInit);
		}

		/// <summary>
		/// Re-key path: the server's KEXINIT, KEXDH_REPLY and NEWKEYS arrive here one at a time,
		/// and failures throw SshException instead of returning false.
		/// </summary>
		public void HandlePacket(SshPacket packet)
		{
			PacketTypeSsh2 type = (PacketTypeSsh2)packet.GetPayload()[0];
			if (type == PacketTypeSsh2.KEXINIT)
			{
				// A server-started re-key gets our KEXINIT first so the hash has clientInit; if
				// SendKexInit already ran, nothing is resent.
				if (clientInit == null)
				{
					SendKexInit();
				}
				if (!ServerInit(packet))
				{
					throw new SshException("no common algorithms");
				}
			}
			else if (type == PacketTypeSsh2.KEXDH_REPLY)
			{
				if (!Reply(packet, true))
				{
					throw new SshException("host key signature is invalid");
				}
			}
			else if (type == PacketTypeSsh2.NEWKEYS)
			{
				((PacketTransport)authenticator.Transport).MacLength = incomingMac.GetMacLength();
				// Only inbound keys change here; the outbound ones switched in Reply right after
				// our NEWKEYS.
				authenticator.SetInboundCipher(decryptor, incomingMac);
			}
			else
			{
				// Anything else the server sends meanwhile goes to the host, as outside an exchange.
				PacketReader reader = new PacketReader(packet.GetPayload());
				reader.ReadType();
				authenticator.GetAcceptor().OnUnhandledPacket((byte)type, reader.ReadRest());
			}
		}

		/// <summary>
		/// Blocks on the authenticator's next packet and demands its type, keeping the first
		/// exchange strictly ordered.
		/// </summary>
		private SshPacket Expect(PacketTypeSsh2 type)
		{
			SshPacket packet = authenticator.ReceivePacket();
			PacketTypeSsh2 received = (PacketTypeSsh2)packet.GetPayload()[0];
			if (received != type)
			{
				throw new SshException("protocol error: unexpected packet type " + received + " in key exchange");
			}
			return packet;
		}

		// Picks the first algorithm of each of our lists that the server also offers, then sends
		// KEXDH_INIT with e = g^x mod p.
		private bool ServerInit(SshPacket packet)
		{
			serverInit = packet.GetPayload();
			// Skips the type byte and the 16-byte cookie to reach the name-lists.
			byte[] rest = new byte[serverInit.Length - 17];
			Buffer.BlockCopy(serverInit, 17, rest, 0, rest.Length);
			PacketReader reader = new PacketReader(rest);
			chosen = new string[6];
			for (int i = 0; i < chosen.Length; i++)
			{
				string[] offered = BinaryHelper.GetString(reader.ReadString()).Split(',');
				// Our order decides: if the server offers hmac-sha1,hmac-sha2-256, hmac-sha2-256
				// is still chosen.
				chosen[i] = Array.Find(Lists[i].Split(','), name => SshBinary.ContainsString(offered, name));
				if (chosen[i] == null)
				{
					return false;
				}
			}
			byte[] random = new byte[64];
			RandomNumberGenerator.Create().GetBytes(random);
			x = new BigNumber(random);
			e = new BigNumber(2L).ModPow(x, Prime);
			PacketBuffer init = new PacketBuffer();
			init.WriteType(PacketTypeSsh2.KEXDH_INIT);
			// Mpint already carries its length prefix, hence WriteBytes.
			init.WriteBytes(Mpint(e));
			authenticator.SendPayload(init.GetBytes());
			return true;
		}

		// Checks the host key's signature over the exchange hash, derives the keys and sends
		// NEWKEYS; in a re-key the outgoing keys switch right after it, under the send lock.
		private bool Reply(SshPacket packet, bool rekey)
		{
			PacketReader reader = new PacketReader(packet.GetPayload());
			reader.ReadType();
			byte[] hostKey = reader.ReadString();
			BigNumber f = new BigNumber(reader.ReadString());
			byte[] signature = reader.ReadString();
			// Shared secret K = f^x mod p, kept in mpint form because the hash and Derive both
			// take it that way.
			byte[] secret = Mpint(f.ModPow(x, Prime));
			// Hash input in fixed order: both version lines, both KEXINIT payloads, the host key
			// blob, e, f and K; any change in order or encoding changes the hash and the signature
			// check fails.
			PacketBuffer exchange = new PacketBuffer();
			exchange.WriteString(((SshAuthCredentials)authenticator.Credentials).ClientVersion);
			exchange.WriteString(authenticator.Credentials.ServerVersion);
			exchange.WriteString(clientInit);
			exchange.WriteString(serverInit);
			exchange.WriteString(hostKey);
			exchange.WriteBytes(Mpint(e));
			exchange.WriteBytes(Mpint(f));
			exchange.WriteBytes(secret);
			byte[] hash;
			using (SHA256 sha = SHA256.Create())
			{
				hash = sha.ComputeHash(exchange.GetBytes());
			}
			// Keys are derived only after the host key's signature over the hash checks out.
			if (!VerifyHostKey(hostKey, signature, hash))
			{
				return false;
			}
			// Derive reads sessionId, so it must be set before the keys below.
			if (sessionId == null)
			{
				sessionId = hash;
			}
			// aes256-ctr takes a 32-byte key and aes128-ctr 16; both IVs are 16 bytes, and letters
			// A to F pick IVs, keys and MAC keys per direction.
			int keyLength = chosen[2] == "aes256-ctr" ? 32 : 16;
			encryptor = new AesCtrTransform(Derive(secret, hash, 'C', keyLength), Derive(secret, hash, 'A', 16));
			keyLength = chosen[3] == "aes256-ctr" ? 32 : 16;
			decryptor = new AesCtrTransform(Derive(secret, hash, 'D', keyLength), Derive(secret, hash, 'B', 16));
			outgoingMac = new HmacProvider(chosen[4], Derive(secret, hash, 'E', HmacProvider.KeyLength(chosen[4])));
			incomingMac = new HmacProvider(chosen[5], Derive(secret, hash, 'F', HmacProvider.KeyLength(chosen[5])));
			PacketBuffer newKeys = new PacketBuffer();
			newKeys.WriteType(PacketTypeSsh2.NEWKEYS);
			// Holding the lock across sending NEWKEYS and the outbound switch keeps senders that
			// take the same lock from slipping a packet between them; the first exchange switches
			// later, in RunInitialExchange.
			lock (authenticator.syncRoot)
			{
				authenticator.SendPayload(newKeys.GetBytes());
				if (rekey)
				{
					authenticator.SetOutboundKeys(sessionId, encryptor, outgoingMac);
				}
			}
			return true;
		}

		private bool VerifyHostKey(byte[] hostKey, byte[] signatureBlob, byte[] hash)
		{
			PacketReader key = new PacketReader(hostKey);
			PacketReader signature = new PacketReader(signatureBlob);
			string name = BinaryHelper.GetString(key.ReadString());
			// The key blob and the signature blob must both name the negotiated host key
			// algorithm.
			if (name != chosen[1] || BinaryHelper.GetString(signature.ReadString()) != name)
			{
				return false;
			}
			// The signature is checked against the SHA-1 digest of the SHA-256 exchange hash.
			byte[] digest = new SHA1CryptoServiceProvider().ComputeHash(hash);
			try
			{
				if (name == "ssh-rsa")
				{
					BigNumber exponent = new BigNumber(key.ReadString());
					new RsaPublicKey(exponent, new BigNumber(key.ReadString())).VerifyDigest(signature.ReadString(), digest);
				}
				else
				{
					// Anything but ssh-rsa is ssh-dss here, since chosen[1] allows only the two;
					// the blob holds p, q, g, y and the constructor takes p, g, q, y.
					BigNumber p = new BigNumber(key.ReadString());
					BigNumber q = new BigNumber(key.ReadString());
					BigNumber g = new BigNumber(key.ReadString());
					new DsaPublicKey(p, g, q, new BigNumber(key.ReadString())).Verify(signature.ReadString(), digest);
				}
			}
			catch (SignatureVerificationException)
			{
				// Only a verification failure means false; other exceptions from reading the blobs
				// propagate.
				return false;
			}
			return true;
		}

		// RFC 4253 7.2: HASH(K || H || letter || session_id), extended by HASH(K || H || so far).
		private byte[] Derive(byte[] secret, byte[] hash, char letter, int length)
		{
			using (SHA256 sha = SHA256.Create())
			{
				PacketBuffer input = new PacketBuffer();
				input.WriteBytes(secret);
				input.WriteBytes(hash);
				input.WriteBytes(new byte[] { (byte)letter });
				input.WriteBytes(sessionId);
				// Every length requested here (16, 20 or 32) fits in one 32-byte SHA-256 output,
				// so the loop is needed only for longer keys; Array.Resize then truncates.
				byte[] key = sha.ComputeHash(input.GetBytes());
				while (key.Length < length)
				{
					PacketBuffer more = new PacketBuffer();
					more.WriteBytes(secret);
					more.WriteBytes(hash);
					more.WriteBytes(key);
					byte[] next = sha.ComputeHash(more.GetBytes());
					byte[] longer = new byte[key.Length + next.Length];
					Buffer.BlockCopy(key, 0, longer, 0, key.Length);
					Buffer.BlockCopy(next, 0, longer, key.Length, next.Length);
					key = longer;
				}
				Array.Resize(ref key, length);
				return key;
			}
		}

		// An SSH mpint with its length: the unsigned bytes, a zero in front when the top bit is set.
		private static byte[] Mpint(BigNumber number)
		{
			KeyBlobWriter writer = new KeyBlobWriter();
			writer.WriteMpint(number);
			return writer.ToArray();
		}
	}
}

using System;

namespace Devart.Security.Ssh
{
	// What the caller knows of the connection: login, key, identification lines and channel sizes.
	internal class SshHostContext
	{
		private readonly string user;

		private readonly string password;

		private readonly string privateKey;

		private readonly AuthMethod method;

		private readonly StorageType storage;

		private readonly string serverVersion;

		private readonly string clientVersion;

		private readonly Random random;

		private readonly bool checkMac;

		private readonly int window;

		private readonly int maxPacket;

		public SshHostContext(string user, string password, AuthMethod method, string privateKey, StorageType storage, string serverVersion, string clientVersion, bool checkMac = true, int window = 1048576, int maxPacket = SshPacket.DefaultChunkSize)
		{
			this.user = user;
			this.password = password;
			this.method = method;
			this.privateKey = privateKey;
			this.storage = storage;
			this.serverVersion = serverVersion;
			this.clientVersion = clientVersion;
			this.checkMac = checkMac;
			this.window = window;
			this.maxPacket = maxPacket;
			random = new Random();
		}

		public string GetUser()
		{
			return user;
		}

		public string GetPassword()
		{
			return password;
		}

		public string GetPrivateKey()
		{
			return privateKey;
		}

		public AuthMethod GetAuthMethod()
		{
			return method;
		}

		public StorageType GetStorageType()
		{
			return storage;
		}

		public Random GetRandom()
		{
			return random;
		}

		public bool ShouldCheckMac()
		{
			return checkMac;
		}

		public int GetWindowSize()
		{
			return window;
		}

		public int GetMaxPacketSize()
		{
			return maxPacket;
		}

		public string GetServerVersion()
		{
			return serverVersion;
		}

		public string GetClientVersion()
		{
			return clientVersion;
		}
	}
}

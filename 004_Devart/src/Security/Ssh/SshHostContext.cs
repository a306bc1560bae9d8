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

		public string g()
		{
			return user;
		}

		public string h()
		{
			return password;
		}

		public string i()
		{
			return privateKey;
		}

		public AuthMethod f()
		{
			return method;
		}

		public StorageType u()
		{
			return storage;
		}

		public Random p()
		{
			return random;
		}

		public bool q()
		{
			return checkMac;
		}

		public int r()
		{
			return window;
		}

		public int s()
		{
			return maxPacket;
		}

		public string v()
		{
			return serverVersion;
		}

		public string w()
		{
			return clientVersion;
		}
	}
}

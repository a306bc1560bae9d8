/*
 * Mutable holder for a proxy's host, port, user and password, with a getter and a setter for each
 * field and no validation.
 */
namespace Devart.Common
{
	internal class ProxyOptions
	{
		private string host;

		private int port;

		private string user;

		private string password;

		/// <summary>
		/// Stores the arguments as given; null strings and a zero port are kept unchanged.
		/// </summary>
		public ProxyOptions(string host, int port, string user, string password)
		{
			this.host = host;
			this.port = port;
			this.user = user;
			this.password = password;
		}

		public string GetHost()
		{
			return host;
		}

		public void SetHost(string value)
		{
			host = value;
		}

		public int GetPort()
		{
			return port;
		}

		public void SetPort(int value)
		{
			port = value;
		}

		public string GetUser()
		{
			return user;
		}

		public void SetUser(string value)
		{
			user = value;
		}

		public string GetPassword()
		{
			return password;
		}

		public void SetPassword(string value)
		{
			password = value;
		}
	}
}

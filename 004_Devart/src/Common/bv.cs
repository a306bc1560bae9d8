namespace Devart.Common
{
	internal class bv
	{
		private string host;

		private int port;

		private string user;

		private string password;

		public bv(string host, int port, string user, string password)
		{
			this.host = host;
			this.port = port;
			this.user = user;
			this.password = password;
		}

		public string b()
		{
			return host;
		}

		public void a(string value)
		{
			host = value;
		}

		public int c()
		{
			return port;
		}

		public void a(int value)
		{
			port = value;
		}

		public string d()
		{
			return user;
		}

		public void b(string value)
		{
			user = value;
		}

		public string e()
		{
			return password;
		}

		public void c(string value)
		{
			password = value;
		}
	}
}

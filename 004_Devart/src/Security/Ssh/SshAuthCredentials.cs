namespace Devart.Security.Ssh
{
	// a user, b password, g the server's identification line, h the client's.
	internal class SshAuthCredentials : IAuthCredentials
	{
		private string user;

		private string password;

		private string serverVersion;

		public string h;

		string IAuthCredentials.a { get { return user; } set { user = value; } }

		string IAuthCredentials.b { get { return password; } set { password = value; } }

		string IAuthCredentials.g { get { return serverVersion; } set { serverVersion = value; } }
	}
}

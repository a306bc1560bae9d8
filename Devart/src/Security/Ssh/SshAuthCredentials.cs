/*
 * Holds credentials behind explicit IAuthCredentials properties, reachable only through that
 * interface; ClientVersion is a plain field that KeyExchange reads by casting.
 */
namespace Devart.Security.Ssh
{
	// ServerVersion is the server's identification line, ClientVersion the client's.
	internal class SshAuthCredentials : IAuthCredentials
	{
		private string user;

		private string password;

		private string serverVersion;

		public string ClientVersion;

		string IAuthCredentials.UserName { get { return user; } set { user = value; } }

		string IAuthCredentials.Password { get { return password; } set { password = value; } }

		string IAuthCredentials.ServerVersion { get { return serverVersion; } set { serverVersion = value; } }
	}
}

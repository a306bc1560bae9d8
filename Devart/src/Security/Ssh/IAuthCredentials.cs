/*
 * Settable user name, password and server version for a connection.
 */
namespace Devart.Security.Ssh
{
	internal interface IAuthCredentials
	{
		string UserName { get; set; }

		string Password { get; set; }

		string ServerVersion { get; set; }
	}
}

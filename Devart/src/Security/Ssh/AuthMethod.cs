/*
 * Authentication methods, numbered from zero in declaration order.
 */
namespace Devart.Security.Ssh
{
	internal enum AuthMethod
	{
		PublicKey,
		Password,
		KeyboardInteractive
	}
}

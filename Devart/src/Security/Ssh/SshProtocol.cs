namespace Devart.Security.Ssh
{
	internal enum SshProtocol
	{
		v1,
		v2
	}
}

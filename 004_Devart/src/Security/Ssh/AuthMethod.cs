namespace Devart.Security.Ssh
{
	internal enum AuthMethod
	{
		a,
		b,
		c
	}
}

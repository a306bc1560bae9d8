namespace Devart.Security.Ssh
{
	internal enum AuthResult
	{
		a,
		b,
		c
	}
}

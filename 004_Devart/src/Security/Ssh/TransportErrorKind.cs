namespace Devart.Security.Ssh
{
	internal enum TransportErrorKind
	{
		a,
		b,
		c
	}
}

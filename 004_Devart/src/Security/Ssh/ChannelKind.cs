namespace Devart.Security.Ssh
{
	internal enum ChannelKind
	{
		c,
		d
	}
}

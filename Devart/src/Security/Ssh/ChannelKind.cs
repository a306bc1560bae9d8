/*
 * Channel kinds; DirectTcpip is the zero default.
 */
namespace Devart.Security.Ssh
{
	internal enum ChannelKind
	{
		DirectTcpip,
		ForwardedTcpip
	}
}

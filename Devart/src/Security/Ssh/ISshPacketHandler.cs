namespace Devart.Security.Ssh
{
	// Marks the handler that routes packets after login.
	internal interface ISshPacketHandler
	{
	}
}

namespace Devart.Security.Ssh
{
	// The caller's reading thread pushes what it receives, and Closed when the socket ends.
	internal interface ITransportLayer
	{
		void Receive(byte[] data, int offset, int count);

		void Closed();
	}
}
